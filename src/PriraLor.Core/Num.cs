using System;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Text;

namespace PriraLor.Core;

public static class Num
{
    /// <summary>Parse a numeric string exactly (no floats). Non-ASCII Unicode digits
    /// are folded to ASCII and Unicode minus signs / dashes to '-'. Accounting
    /// parentheses "(250)" give -250. Currency symbols, words and any other text are
    /// dropped; only digits, '.', ',', apostrophes, spaces and a leading sign are kept.
    /// When both '.' and ',' appear, whichever comes last is the decimal separator.
    /// A lone '.' is a decimal point unless it repeats; a lone ',' is grouping when it
    /// repeats or is followed by exactly 3 digits with more digits before it.
    /// Returns null if the input has no interpretable number (e.g. "Chf", "hello").</summary>
    public static Dec? Parse(string? raw)
    {
        if (raw == null) return null;
        string s = TrimWhitespaceAndNewlines(raw);
        if (s.Length == 0) return null;

        // Uniform cleanup: fold Unicode dashes to '-' (U+2212 minus sign, en/em dash),
        // transliterate non-ASCII Unicode digits to ASCII.
        s = s.Replace('−', '-').Replace('–', '-').Replace('—', '-');
        var folded = new StringBuilder(s.Length);
        foreach (Rune rune in s.EnumerateRunes())
        {
            if (!rune.IsAscii)
            {
                // Runes with no numeric value return -1. Fractions such as ½ return 0.5. Both fall
                // through unchanged and are dropped later by the digit filter.
                double num = Rune.GetNumericValue(rune);
                if (num >= 0 && num <= 9 && num == Math.Floor(num))
                {
                    folded.Append((char)('0' + (int)num));
                    continue;
                }
            }
            folded.Append(rune.ToString());
        }
        s = folded.ToString();

        Rune[] runes = s.EnumerateRunes().ToArray();

        // Accounting negatives: "(250.00)" -> -250.00
        bool parenNegative = false;
        // Runs before the filter below, so "(CHF 250)" still gives -250. It needs more than two
        // runes, so "()" is not treated as a negative wrapper.
        if (runes.Length > 2 && runes[0].Value == '(' && runes[^1].Value == ')')
        {
            parenNegative = true;
            runes = runes[1..^1];
        }

        // Keep only digit / separator runes plus a leading sign. Everything else
        // (currency symbols, words, any non-numeric text) is dropped.
        var kept = new StringBuilder();
        foreach (Rune rune in runes)
        {
            int value = rune.Value;
            if (value >= '0' && value <= '9') kept.Append((char)value);
            else if (value == '.' || value == ',' || value == '\'' ||
                     value == 0x2009 /*thin space*/ || value == 0x0020) kept.Append((char)value);
            else if (value == '-' || value == '+') { if (kept.Length == 0) kept.Append((char)value); }
        }
        string body = kept.ToString();

        string sign = "";
        if (body.StartsWith('-')) { sign = "-"; body = body[1..]; }
        else if (body.StartsWith('+')) body = body[1..];

        int lastDot = body.LastIndexOf('.');
        int lastComma = body.LastIndexOf(',');

        // Decide which separator (if any) is the decimal point.
        char? decimalSep;
        if (lastDot >= 0 && lastComma >= 0)
            decimalSep = lastDot > lastComma ? '.' : ',';                 // whichever appears last
        else if (lastDot < 0 && lastComma < 0)
            decimalSep = null;
        else
        {
            char sep = lastDot >= 0 ? '.' : ',';
            int idx = body.LastIndexOf(sep);
            // A lone dot is grouping only when it repeats; a lone comma is grouping
            // when it repeats or is followed by exactly 3 digits with more digits
            // before it.
            if (sep == '.' ? body.Count(c => c == sep) > 1 : LooksLikeGrouping(body, sep, idx))
                decimalSep = null;
            else
                decimalSep = sep;
        }

        string intPart, fracPart = "";
        if (decimalSep != null)
        {
            char ds = decimalSep!.Value;
            int idx = body.LastIndexOf(ds);
            intPart = body[..idx];
            fracPart = body[(idx + 1)..];
        }
        else
        {
            intPart = body;
        }

        // Grouping separators (and any non-digit junk) are dropped outright.
        intPart = new string(intPart.Where(c => c >= '0' && c <= '9').ToArray());
        fracPart = new string(fracPart.Where(c => c >= '0' && c <= '9').ToArray());

        // Inputs such as "-", "." or "Chf" reach this point with no digits.
        if (intPart.Length == 0 && fracPart.Length == 0) return null;
        // ".5" becomes "0.5" so Dec.FromString always sees a leading digit.
        if (intPart.Length == 0) intPart = "0";

        Dec? result = Dec.FromString(sign + intPart + (fracPart.Length == 0 ? "" : "." + fracPart));
        if (result == null) return null;
        return parenNegative ? -result.Value : result;
    }

    private static bool LooksLikeGrouping(string s, char mark, int idx)
    {
        string after = s[(idx + 1)..];
        if (s.Count(c => c == mark) > 1) return true;
        return after.Length == 3 && idx > 0 && after.All(c => c >= '0' && c <= '9');
    }

    internal static string TrimWhitespaceAndNewlines(string s)
    {
        int start = 0, end = s.Length;
        while (start < end && IsWhitespaceOrNewline(s[start])) start++;
        while (end > start && IsWhitespaceOrNewline(s[end - 1])) end--;
        return s[start..end];
    }

    private static bool IsWhitespaceOrNewline(char c) =>
        char.IsWhiteSpace(c) || char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.SpaceSeparator;

    // ---- thin convenience wrappers ----

    public static Dec? Divide(Dec a, Dec b) => Dec.Divide(a, b);
    public static Dec Round(Dec value, int places, Dec.Rounding mode = Dec.Rounding.Plain) =>
        Dec.Round(value, places, mode);
    public static Dec Abs(Dec value) => Dec.Abs(value);

    // ---- powers ----

    /// <summary>Exact integer power (non-negative or negative exponent). A negative
    /// exponent divides one by the result, so it is null where that division fails.</summary>
    public static Dec? Power(Dec b, int exponent)
    {
        if (exponent == 0) return Dec.One;
        Dec result = Dec.One;
        // Math.Abs(int.MinValue) throws OverflowException, so that exponent cannot be used.
        for (int i = 0; i < Math.Abs(exponent); i++)
            result = result * b;
        return exponent >= 0 ? result : Divide(Dec.One, result);
    }

    /// <summary>Power with a non-integer exponent: computed via double, re-parsed and rounded
    /// to 12 decimal places. Null on complex/infinite results (non-positive base, fractional
    /// exponent) — we don't fake complex numbers.</summary>
    public static Dec? Power(Dec b, double exponent)
    {
        double x = Double(b);
        // The negated comparison also catches a NaN base. A negative base with a whole exponent
        // passes, so (-2)^3 gives -8.
        if (!(x > 0) && exponent != Math.Round(exponent)) return null;   // complex result
        double r = Math.Pow(x, exponent);
        if (double.IsNaN(r) || double.IsInfinity(r)) return null;
        var d = FromDouble(r);
        // Rounding to 12 places hides double noise. For example, 2^0.5 gives 1.414213562373.
        return d is null ? null : Round(d.Value, 12);
    }

    /// <summary>Display / JSON-interop helpers (double is OK in these paths).</summary>
    public static double Double(Dec value) =>
        value.IsNaN ? double.NaN : double.Parse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture);
    public static Dec? FromDouble(double value) =>
        double.IsFinite(value) ? Dec.FromString(value.ToString("R", CultureInfo.InvariantCulture)) : null;

    // ---- formatting (grouping in groups of 3) ----

    /// <summary>Plain numeric string, rounded to at most maxPlaces decimal places, with
    /// optional thousand grouping ("50,000,000.5" style).</summary>
    public static string String(Dec value, int maxPlaces = 6, bool grouping = true)
    {
        if (value.IsNaN) return "NaN";
        Dec r = Dec.Round(value, maxPlaces);
        // Beyond 15 decimal places, limit the value to 15 significant digits first.
        if (maxPlaces > 15) r = Dec.Round(Dec.RoundSignificant(r, 15), maxPlaces);
        if (r.IsZero) return "0";
        r.Split(out string intPart, out string fracPart);
        var sb = new StringBuilder();
        if (r.Sign < 0) sb.Append('-');
        sb.Append(grouping ? Group(intPart) : intPart);
        if (fracPart.Length > 0) sb.Append('.').Append(fracPart);
        string text = sb.ToString();
        return text == "-0" ? "0" : text;
    }

    /// <summary>Exactly `places` decimal places, with grouping.
    /// "50,000,000.00" for a 2-decimal helper.</summary>
    public static string Money(Dec value, int places = 2, bool grouping = true)
    {
        if (value.IsNaN) return "NaN";
        Dec r = Dec.Round(value, places);
        r.Split(out string intPart, out string fracPart);
        var sb = new StringBuilder();
        if (r.Sign < 0) sb.Append('-');
        sb.Append(grouping ? Group(intPart.Length == 0 ? "0" : intPart) : (intPart.Length == 0 ? "0" : intPart));
        // Pads or cuts the fraction to exactly `places` digits. For example, 2.5 at 2 places gives
        // "2.50".
        if (places > 0) sb.Append('.').Append(fracPart.PadRight(places, '0')[..places]);
        string text = sb.ToString();
        // A negative value that rounds to zero, such as -0.001 at 2 places, would otherwise print
        // as "-0.00".
        return text == "-0." + new string('0', places) || text == "-0" ? (places > 0 ? "0." + new string('0', places) : "0") : text;
    }

    /// <summary>Percent display. Signed mode gives positive values a leading "+".</summary>
    public static string Percent(Dec value, int maxPlaces = 4, bool signed = false)
    {
        string text = String(value, maxPlaces) + "%";
        // Zero and negative values get no "+"; negatives already carry their "-".
        return signed && value > Dec.Zero ? "+" + text : text;
    }

    /// <summary>Integer with thousand grouping ("50,000,000" style separators).</summary>
    public static string Int(long value)
    {
        // Goes through decimal because Math.Abs(long.MinValue) throws OverflowException. For
        // example, -9223372036854775808 prints as "-9,223,372,036,854,775,808".
        string digits = Math.Abs((decimal)value).ToString(CultureInfo.InvariantCulture);
        return (value < 0 ? "-" : "") + Group(digits);
    }

    internal static string Group(string digits)
    {
        // Accepts any non-negative digit string (no sign). Groups from the right in threes.
        if (digits.Length <= 3) return digits;
        var sb = new StringBuilder(digits.Length + digits.Length / 3);
        // For example, "1234567" has head 1, giving "1,234,567". "123456" has head 0, and the
        // sb.Length check keeps a comma from being written first, giving "123,456".
        int head = digits.Length % 3;               // 0 = no leading partial group
        if (head > 0) sb.Append(digits, 0, head);
        for (int i = head; i < digits.Length; i += 3)
        {
            if (sb.Length > 0) sb.Append(',');
            sb.Append(digits, i, 3);
        }
        return sb.ToString();
    }
}
