using System.Globalization;
using System.Numerics;
using System.Text;

namespace PriraLor.Core;

/// <summary>The exact decimal every calculator computes with: a whole number of units and the
/// count of decimal places they stand for, so sums and products never round. A quotient that
/// does not end is cut at <see cref="QuotientPlaces"/> places. NaN stands for a division by zero.</summary>
public readonly struct Dec : IEquatable<Dec>, IComparable<Dec>
{
    /// <summary>How many places a quotient that does not end keeps: well past the 28 digits of
    /// the converter's factors.</summary>
    public const int QuotientPlaces = 40;

    public enum Rounding
    {
        /// <summary>Half away from zero.</summary>
        Plain,
        /// <summary>Always up, towards positive infinity.</summary>
        Up,
    }

    private readonly BigInteger _units;
    private readonly int _places;
    private readonly bool _nan;

    private Dec(BigInteger units, int places, bool nan = false)
    {
        // Kept in its shortest form, so that equal values are equal fields.
        if (places < 0)
        {
            units *= BigInteger.Pow(10, -places);
            places = 0;
        }
        while (places > 0 && !units.IsZero && (units % 10).IsZero)
        {
            units /= 10;
            places--;
        }
        _units = units.IsZero ? BigInteger.Zero : units;
        _places = units.IsZero ? 0 : places;
        _nan = nan;
    }

    public static readonly Dec Zero = new(0, 0);
    public static readonly Dec One = new(1, 0);
    public static readonly Dec Hundred = new(100, 0);
    public static readonly Dec NaN = new(0, 0, true);

    public bool IsZero => !_nan && _units.IsZero;
    public bool IsNaN => _nan;
    public int Sign => _nan ? 0 : _units.Sign;

    /// <summary>Plain text such as "-12.5" or "0.001"; null where it is not a number. An exponent
    /// ("1.5E-07", as doubles print) is taken too.</summary>
    public static Dec? FromString(string? text)
    {
        string s = (text ?? "").Trim();
        int exponent = 0;
        int e = s.IndexOfAny(['e', 'E']);
        if (e >= 0)
        {
            if (!int.TryParse(s[(e + 1)..], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out exponent)) return null;
            s = s[..e];
        }
        bool negative = s.StartsWith('-');
        if (negative || s.StartsWith('+')) s = s[1..];
        int dot = s.IndexOf('.');
        string whole = dot < 0 ? s : s[..dot];
        string fraction = dot < 0 ? "" : s[(dot + 1)..];
        if (whole.Length + fraction.Length == 0 || !(whole + fraction).All(c => c is >= '0' and <= '9')) return null;
        BigInteger units = BigInteger.Parse(whole + fraction, CultureInfo.InvariantCulture);
        int places = fraction.Length - exponent;
        if (places < 0)
        {
            units *= BigInteger.Pow(10, -places);
            places = 0;
        }
        return new Dec(negative ? -units : units, places);
    }

    public static implicit operator Dec(int value) => new(value, 0);
    public static explicit operator Dec(long value) => new(value, 0);

    private static BigInteger Scaled(Dec d, int places) => d._units * BigInteger.Pow(10, places - d._places);

    public static Dec operator +(Dec a, Dec b)
    {
        if (a._nan || b._nan) return NaN;
        int places = Math.Max(a._places, b._places);
        return new Dec(Scaled(a, places) + Scaled(b, places), places);
    }

    public static Dec operator -(Dec a, Dec b) => a + -b;
    public static Dec operator -(Dec a) => a._nan ? NaN : new Dec(-a._units, a._places);
    public static Dec operator *(Dec a, Dec b) => a._nan || b._nan ? NaN : new Dec(a._units * b._units, a._places + b._places);

    /// <summary>The quotient, NaN for a zero divisor.</summary>
    public static Dec operator /(Dec a, Dec b) => Divide(a, b) ?? NaN;

    /// <summary>The quotient, exact where it ends and cut at <see cref="QuotientPlaces"/> places
    /// where it does not; null for a zero divisor.</summary>
    public static Dec? Divide(Dec a, Dec b)
    {
        if (b.IsZero) return null;
        if (a._nan || b._nan) return NaN;
        // a / b = (A / 10^pa) / (B / 10^pb) = A · 10^(pb + Q) / (B · 10^pa) / 10^Q
        BigInteger numerator = a._units * BigInteger.Pow(10, b._places + QuotientPlaces);
        BigInteger denominator = b._units * BigInteger.Pow(10, a._places);
        return new Dec(BigInteger.Divide(numerator, denominator), QuotientPlaces);
    }

    public static Dec Abs(Dec value) => value._units.Sign < 0 ? -value : value;

    /// <summary>The value at <paramref name="places"/> decimal places at the most.</summary>
    public static Dec Round(Dec value, int places, Rounding mode = Rounding.Plain)
    {
        if (value._nan || value._places <= places) return value;
        BigInteger step = BigInteger.Pow(10, value._places - places);
        BigInteger kept = BigInteger.DivRem(value._units, step, out BigInteger rest);
        if (!rest.IsZero)
        {
            if (mode == Rounding.Up)
            {
                if (rest.Sign > 0) kept += 1;
            }
            else if (BigInteger.Abs(rest) * 2 >= step)
            {
                kept += value._units.Sign;
            }
        }
        return new Dec(kept, places);
    }

    /// <summary>The value with <paramref name="digits"/> significant digits at the most.</summary>
    public static Dec RoundSignificant(Dec value, int digits)
    {
        if (value._nan || value._units.IsZero) return value;
        int length = BigInteger.Abs(value._units).ToString(CultureInfo.InvariantCulture).Length;
        int integerDigits = length - value._places;
        return Round(value, digits - integerDigits);
    }

    /// <summary>The digits before and after the point, without the sign ("0" before a point with nothing ahead of it).</summary>
    public void Split(out string intDigits, out string fracDigits)
    {
        string digits = BigInteger.Abs(_units).ToString(CultureInfo.InvariantCulture).PadLeft(_places + 1, '0');
        intDigits = digits[..^_places];
        fracDigits = digits[^_places..];
    }

    public override string ToString()
    {
        if (_nan) return "NaN";
        Split(out string intDigits, out string fracDigits);
        var text = new StringBuilder();
        if (_units.Sign < 0) text.Append('-');
        text.Append(intDigits);
        if (fracDigits.Length > 0) text.Append('.').Append(fracDigits);
        return text.ToString();
    }

    public int CompareTo(Dec other)
    {
        int places = Math.Max(_places, other._places);
        return Scaled(this, places).CompareTo(Scaled(other, places));
    }

    public bool Equals(Dec other) => _nan == other._nan && _units == other._units && _places == other._places;
    public override bool Equals(object? obj) => obj is Dec other && Equals(other);
    public override int GetHashCode() => (_units, _places, _nan).GetHashCode();

    public static bool operator ==(Dec a, Dec b) => !a._nan && a.Equals(b);
    public static bool operator !=(Dec a, Dec b) => !(a == b);
    public static bool operator <(Dec a, Dec b) => !a._nan && !b._nan && a.CompareTo(b) < 0;
    public static bool operator >(Dec a, Dec b) => !a._nan && !b._nan && a.CompareTo(b) > 0;
    public static bool operator <=(Dec a, Dec b) => !a._nan && !b._nan && a.CompareTo(b) <= 0;
    public static bool operator >=(Dec a, Dec b) => !a._nan && !b._nan && a.CompareTo(b) >= 0;
}
