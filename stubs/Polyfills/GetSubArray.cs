// Stands in for System.Runtime.CompilerServices.RuntimeHelpers.GetSubArray (.NET Core 3.0+), missing from
// net48: the compiler calls it for a range on an array (runes[1..^1]). A source-defined type is taken first.
namespace System.Runtime.CompilerServices;

internal static class RuntimeHelpers
{
    public static T[] GetSubArray<T>(T[] array, Range range)
    {
        var (offset, length) = range.GetOffsetAndLength(array.Length);
        var result = new T[length];
        Array.Copy(array, offset, result, 0, length);
        return result;
    }
}
