// Stands in for string.Concat(ReadOnlySpan<char>, ReadOnlySpan<char>) (.NET Core 3.0+), missing from net48.
namespace System;

internal static class StringConcatSpan
{
    extension(string)
    {
        public static string Concat(ReadOnlySpan<char> str0, ReadOnlySpan<char> str1) => str0.ToString() + str1.ToString();
    }
}
