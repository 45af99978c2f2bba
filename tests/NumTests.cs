/*
 * Tests the exact decimal type, the number formatting, the calculator and the unit converter in
 * the core library, using the helpers in Given. Expected figures are written as text and made
 * exact with D, so no binary rounding enters them. Calculator tests replay a key string through
 * Keys, which turns each character into one calculator call, then read the display, tape or
 * memory. Converter tests pick rows by label with Value and Row.
 */
using PriraLor.Core;
using static PriraLor.Tests.Given;

namespace PriraLor.Tests;

/// <summary>What the core tests share: exact figures from text, rows by label, days in a calendar.</summary>
internal static class Given
{
    public static readonly KCalendar Utc = KCalendar.For("UTC");

    /// <summary>
    /// Throws rather than returning null, so a typo in an expected figure fails the test at once.
    /// </summary>
    public static Dec D(string text) => Dec.FromString(text) ?? throw new ArgumentException(text);

    /// <summary>
    /// Single fails the test when a label is missing or repeated.
    /// </summary>
    public static ResultRow Row(IEnumerable<ResultRow> rows, string label) => rows.Single(r => r.Label == label);

    public static string Value(IEnumerable<ResultRow> rows, string label) => Row(rows, label).Value;

    /// <summary>
    /// MakeDate takes day, month and year, the reverse of this helper's order, and Utc is used when
    /// no calendar is given.
    /// </summary>
    public static DateTime Date(int year, int month, int day, KCalendar? calendar = null, int hour = 0, int minute = 0, int second = 0) =>
        CalendarKit.MakeDate(day, month, year, calendar ?? Utc, hour, minute, second)!.Value;
}

public class NumTests
{
    /// <summary>
    /// A comma before exactly three digits is grouping, so 1,234 is 1234; after dot groups, or
    /// before one digit, it is the decimal mark. Parentheses and the Unicode minus mean negative,
    /// digits of another script read as 345, and a currency code and space grouping are skipped;
    /// text without digits gives null.
    /// </summary>
    [Theory]
    [InlineData("1,234,567.89", "1234567.89")]
    [InlineData("1.234,5", "1234.5")]
    [InlineData("12,5", "12.5")]
    [InlineData("1,234", "1234")]
    [InlineData("1.000.000", "1000000")]
    [InlineData("(250.00)", "-250")]
    [InlineData("\u2212" + "5", "-5")]
    [InlineData("\u0663\u0664\u0665", "345")]
    [InlineData("CHF 1 000", "1000")]
    [InlineData("Chf", null)]
    [InlineData("   ", null)]
    public void ParseReadsTheNumberPeopleType(string text, string? expected) =>
        Assert.Equal(expected, Num.Parse(text)?.ToString());

    [Fact]
    public void StringRoundsGroupsAndCapsSignificantDigits()
    {
        Assert.Equal("1,234,567.89", Num.String(D("1234567.891"), 2));
        Assert.Equal("1234567.89", Num.String(D("1234567.891"), 2, grouping: false));
        // A value that rounds to zero prints as 0 with no minus sign.
        Assert.Equal("0", Num.String(D("-0.0000001")));
        // Twenty places are asked for, but the text stops at 15 significant digits.
        Assert.Equal("0.333333333333333", Num.String(Dec.One / 3, 20));
        Assert.Equal("NaN", Num.String(Dec.One / 0));
    }

    [Fact]
    public void MoneyKeepsItsPlacesAndRoundsHalfAwayFromZero()
    {
        Assert.Equal("1,234.50", Num.Money(D("1234.5")));
        Assert.Equal("-1,234.50", Num.Money(D("-1234.5")));
        // 2.675 is held exactly, so the half is seen and rounded away from zero to 2.68.
        Assert.Equal("2.68", Num.Money(D("2.675")));
        Assert.Equal("3", Num.Money(D("2.5"), 0));
    }

    [Fact]
    public void PercentSignsOnlyARise()
    {
        Assert.Equal("12.5%", Num.Percent(D("12.5")));
        Assert.Equal("+12.5%", Num.Percent(D("12.5"), signed: true));
        // Only a rise gets a plus: -3 keeps its own minus and 0 gets no sign.
        Assert.Equal("-3%", Num.Percent(-3, signed: true));
        Assert.Equal("0%", Num.Percent(0, signed: true));
    }
}

public class DecTests
{
    [Fact]
    public void SumsAndProductsAreExact()
    {
        Assert.Equal(D("0.3"), D("0.1") + D("0.2"));
        Assert.Equal(D("0.0001"), D("0.01") * D("0.01"));
        Assert.True(D("3.0") == 3);
        Assert.True(D("-0.5") < 0);
        // Trailing zeros are dropped when printing, and the next line shows that exponent notation
        // is read.
        Assert.Equal("-0.01", D("-0.010").ToString());
        Assert.Equal(D("0.00000015"), Dec.FromString("1.5E-07"));
        Assert.Null(Dec.FromString("1.2.3"));
    }

    [Fact]
    public void DivisionEndsWhereItCanAndIsCutWhereItCannot()
    {
        Assert.Equal(D("0.125"), Dec.Divide(1, 8));
        Assert.Equal(D("0." + new string('3', Dec.QuotientPlaces)), Dec.Divide(1, 3));
        // Divide gives null for a zero divisor, while the / operator gives NaN.
        Assert.Null(Dec.Divide(1, 0));
        Assert.True((Dec.One / 0).IsNaN);
    }

    /// <summary>
    /// Plain rounds half away from zero: 2.45 goes to 2.5 and -2.5 to -3. Up moves toward positive
    /// infinity: 2.41 goes to 2.5 and -2.49 to -2.4.
    /// </summary>
    [Theory]
    [InlineData("2.45", 1, Dec.Rounding.Plain, "2.5")]
    [InlineData("-2.5", 0, Dec.Rounding.Plain, "-3")]
    [InlineData("2.44", 1, Dec.Rounding.Plain, "2.4")]
    [InlineData("2.41", 1, Dec.Rounding.Up, "2.5")]
    [InlineData("-2.49", 1, Dec.Rounding.Up, "-2.4")]
    public void RoundGoesHalfAwayFromZeroOrUp(string value, int places, Dec.Rounding mode, string expected) =>
        Assert.Equal(expected, Dec.Round(D(value), places, mode).ToString());

    [Fact]
    public void RoundSignificantAndSplitCountDigits()
    {
        // 123456 to two significant digits keeps 12 and fills zeros to give 120000; leading zeros
        // are not counted, so 0.0012345 gives 0.00123.
        Assert.Equal(D("120000"), Dec.RoundSignificant(123456, 2));
        Assert.Equal(D("0.00123"), Dec.RoundSignificant(D("0.0012345"), 3));
        // Split gives both parts as text: the whole part without its sign, and the fraction with
        // its leading zero.
        D("-12.034").Split(out string whole, out string fraction);
        Assert.Equal(("12", "034"), (whole, fraction));
    }
}

public class CalculatorTests
{
    /// <summary>
    /// Characters with no case fall through the switch and are ignored, and C is clear entry, not
    /// clear all.
    /// </summary>
    private static Calculator Keys(string keys)
    {
        var calc = new Calculator();
        foreach (char key in keys)
        {
            switch (key)
            {
                case >= '0' and <= '9': calc.Digit(key - '0'); break;
                case '.': calc.DecimalPoint(); break;
                case '+': calc.Press(Calculator.Operation.Add); break;
                case '-': calc.Press(Calculator.Operation.Subtract); break;
                case '*': calc.Press(Calculator.Operation.Multiply); break;
                case '/': calc.Press(Calculator.Operation.Divide); break;
                case '=': calc.PressEquals(); break;
                case '%': calc.Percent(); break;
                case 'r': calc.SquareRoot(); break;
                case 'm': calc.MemoryAdd(); break;
                case 'n': calc.MemorySubtract(); break;
                case 'R': calc.MemoryRecall(); break;
                case 'C': calc.ClearEntry(); break;
            }
        }
        return calc;
    }

    [Fact]
    public void AChainIsWorkedLeftToRightAndRolledOnTheTape()
    {
        // Each operator is worked as it comes, not by precedence: 2 + 3 is 5, then 5 × 4 is 20,
        // and each step goes on the tape.
        var calc = Keys("2+3*4=");

        Assert.Equal("20", calc.Display);
        Assert.Equal("2 + 3 = 5\n5 × 4 = 20", calc.TapeText());
    }

    [Fact]
    public void EqualsAgainRepeatsTheLastOperation() => Assert.Equal("6", Keys("2+2==").Display);

    [Fact]
    public void PercentIsAPartOfTheAmountOrAFraction()
    {
        // After an operator, % takes that share of the first amount: 11% of 30 is 3.3, and equals
        // adds it to give 33.3. With nothing pending, 30% is the fraction 0.3.
        var calc = Keys("30+11%");
        Assert.Equal("3.3", calc.Display);
        calc.PressEquals();
        Assert.Equal("33.3", calc.Display);
        Assert.Equal("0.3", Keys("30%").Display);
    }

    [Fact]
    public void MemoryAddsSubtractsAndRecalls()
    {
        // M+ 5, M+ 3 and M- 2 leave 6 in memory; each C clears only the entry, and R recalls 6.
        var calc = Keys("5mC3mC2nCR");

        Assert.Equal(D("6"), calc.Memory);
        Assert.Equal("6", calc.Display);
        calc.MemoryClear();
        Assert.False(calc.HasMemory);
    }

    [Fact]
    public void SquareRootIsExactWhereItEndsAndNoneForANegative()
    {
        Assert.Equal("12", Keys("144r").Display);
        Assert.Equal("1.4142135624", Keys("2r").Display);
        // ToggleSign is called directly because Keys maps no sign key.
        var negative = Keys("4");
        negative.ToggleSign();
        negative.SquareRoot();
        Assert.Equal("Not a number", negative.Display);
    }

    [Fact]
    public void DividingByZeroStopsUntilTheNextDigit()
    {
        // An operator pressed after the divide-by-zero message keeps the error; only a digit
        // starts a new entry.
        var calc = Keys("5/0=");
        Assert.Equal(Calculator.DivideByZero, calc.Display);
        calc.Press(Calculator.Operation.Add);
        Assert.True(calc.HasError);
        calc.Digit(7);
        Assert.Equal("7", calc.Display);
    }
}

public class ConverterTests
{
    [Fact]
    public void MilesReadBackInKilometresWithBothOneUnitRates()
    {
        var rows = ConverterText.Rows(UnitKind.Length, "mi", "km", "10");

        Assert.Equal("16.09344 km", Value(rows, "10 mi in kilometre"));
        Assert.Equal("1.609344 km", Value(rows, "1 mi ="));
        Assert.Equal("0.6213712 mi", Value(rows, "1 km ="));
    }

    [Fact]
    public void TemperatureAddsItsOffsetAndBelowZeroReadsNegative()
    {
        // 100 °C × 1.8 + 32 is 212 °F, and 1 °C is 33.8 °F, because the offset is added as well as
        // the factor.
        var rows = ConverterText.Rows(UnitKind.Temperature, "celsius", "fahrenheit", "100");

        Assert.Equal("212 °F", Value(rows, "100 °C in fahrenheit"));
        Assert.Equal("33.8 °F", Value(rows, "1 °C ="));
        // (1 − 32) / 1.8 is -17.222222 °C, and being below zero it gets the Negative tone.
        Assert.Equal("-17.222222 °C", Value(rows, "1 °F ="));
        Assert.Equal(ResultRow.Tones.Negative, Row(rows, "1 °F =").Tone);
        Assert.Empty(ConverterText.Rows(UnitKind.Temperature, "celsius", "fahrenheit", "warm"));
    }
}
