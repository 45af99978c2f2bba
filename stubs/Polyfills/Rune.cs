// Stands in for System.Text.Rune and string.EnumerateRunes (.NET Core 3.0+), missing from net48
// (the Rune some referenced assemblies carry is internal to them): one Unicode scalar value.
using System.Globalization;

namespace System.Text;

internal readonly struct Rune(int value)
{
    public int Value { get; } = value;

    public bool IsAscii => Value < 0x80;

    public static double GetNumericValue(Rune rune) => CharUnicodeInfo.GetNumericValue(rune.ToString(), 0);

    public override string ToString() => char.ConvertFromUtf32(Value);
}

internal static class RuneEnumeration
{
    /// <summary>The string's scalar values; a lone surrogate reads as U+FFFD, as in .NET.</summary>
    public static IEnumerable<Rune> EnumerateRunes(this string text)
    {
        for (int i = 0; i < text.Length; i++)
        {
            if (char.IsSurrogatePair(text, i))
            {
                yield return new Rune(char.ConvertToUtf32(text[i], text[i + 1]));
                i++;
            }
            else
            {
                yield return new Rune(char.IsSurrogate(text[i]) ? 0xFFFD : text[i]);
            }
        }
    }
}
