using PriraLor.Core;
using static PriraLor.Tests.Given;

namespace PriraLor.Tests;

public class DateTests
{
    // Monday 15 January 2024 is a working holiday; Saturday 6 January one that falls on a weekend.
    private static readonly Holiday[] Holidays = [new("2024-01-15", "MLK Day"), new("2024-01-06", "Epiphany")];

    private static DateOptions Options(bool includeEnd = false) => DateOptions.For(Utc, includeEnd, WeekendRule.SatSun, Holidays);

    [Fact]
    public void BetweenCountsDaysWeekendsAndWorkdaysLessHolidays()
    {
        var rows = DateMath.Between(Date(2024, 1, 1), Date(2024, 1, 31), Options()).Rows;

        Assert.Equal("30", Value(rows, "Total days"));
        Assert.Equal("30 days", Value(rows, "Calendar breakdown"));
        Assert.Equal("8", Value(rows, "Weekend days"));
        Assert.Equal("21", Value(rows, "Workdays"));
        Assert.Equal("weekend: Sun + Sat, 1 holiday excluded", Row(rows, "Workdays").SummaryText);
        Assert.Equal("MLK Day", Value(rows, "Holidays in range"));
        Assert.Equal("4 weeks 2 days", Value(rows, "Weeks and days"));
        Assert.Equal("4.2857", Value(rows, "Total weeks"));
    }

    [Fact]
    public void BetweenCanCountTheEndDateAndTakesEitherOrder()
    {
        var span = DateMath.Between(Date(2024, 1, 31), Date(2024, 1, 1), Options(includeEnd: true));

        Assert.True(span.Reversed);
        Assert.Equal(31, span.TotalDays);
        Assert.Equal(22, span.Workdays);
        Assert.Equal("1 month", span.CalendarPhrase);
        Assert.Equal("End date is before start date", Value(span.Rows, "Direction"));
    }

    [Fact]
    public void BetweenShowsTheHourADaylightSavingChangeTakes()
    {
        var berlin = KCalendar.For("Europe/Berlin");
        var span = DateMath.Between(Date(2024, 3, 30, berlin), Date(2024, 4, 1, berlin), DateOptions.For(berlin));

        Assert.Equal(2, span.TotalDays);
        Assert.Equal("−1h 00m 00s", Value(span.Rows, "Daylight-saving shift"));
        Assert.Equal("real elapsed time is 1 day, 23h 00m 00s in Europe/Berlin", Row(span.Rows, "Daylight-saving shift").SummaryText);
    }

    [Fact]
    public void ShiftClampsToTheMonthEnd()
    {
        var shift = DateMath.Shift(Date(2024, 1, 31), [new(DateMath.Unit.Months, 1)], false, Options());

        Assert.Equal("Thursday, 29 February 2024", Value(shift.Rows, "Result"));
        Assert.Equal("29", Value(shift.Rows, "Net days moved"));
        Assert.Equal("day 31 does not exist in that month", Value(shift.Rows, "Clamped to month end"));
    }

    [Fact]
    public void ShiftByWorkdaysSkipsWeekendsAndHolidaysBothWays()
    {
        var holiday = DateOptions.For(Utc, holidays: [new Holiday("2024-01-09", "Closed")]);
        DateMath.Term[] threeWorkdays = [new(DateMath.Unit.Workdays, 3)];

        Assert.Equal(Date(2024, 1, 10), DateMath.Shift(Date(2024, 1, 5), threeWorkdays, false, Options()).Result);
        Assert.Equal(Date(2024, 1, 11), DateMath.Shift(Date(2024, 1, 5), threeWorkdays, false, holiday).Result);
        Assert.Equal(Date(2024, 1, 5), DateMath.Shift(Date(2024, 1, 10), threeWorkdays, true, Options()).Result);
    }

    [Fact]
    public void FactsGiveTheIsoWeekOfTheNextYearAtTheTurn()
    {
        var rows = DateMath.Facts(Date(2024, 12, 30), Options(), Date(2024, 12, 25)).Rows;

        Assert.Equal("Monday", Value(rows, "Day of week"));
        Assert.Equal("Week 1 of 2025", Value(rows, "ISO week"));
        Assert.Equal("365 of 366", Value(rows, "Day of year"));
        Assert.Equal("1 day left in the year", Row(rows, "Day of year").SummaryText);
        Assert.Equal("5", Value(rows, "Week of month"));
        Assert.Equal("Q4", Value(rows, "Quarter"));
        Assert.Equal("in 5 days", Value(rows, "Relative to today"));
        Assert.Equal("1735516800", Value(rows, "Unix timestamp"));
        Assert.Equal("2,460,675", Value(rows, "Julian day number"));
    }

    [Fact]
    public void AgeCountsYearsMonthsDaysAndTheNextBirthday()
    {
        var rows = DateMath.Age(Date(1990, 5, 15), Date(2024, 3, 10), Options()).Rows;

        Assert.Equal("33 years, 9 months, 24 days", Value(rows, "Age"));
        Assert.Equal("Tuesday", Value(rows, "Born on a"));
        Assert.Equal("in 66 days", Value(rows, "Next birthday"));
        Assert.Equal("turning 34, on a Wednesday", Row(rows, "Next birthday").SummaryText);
        Assert.Equal("12,353", Value(rows, "Total days lived"));
        Assert.Equal("405", Value(rows, "Total months"));
    }

    [Fact]
    public void ALeapDayBirthdayFallsOnTheFirstOfMarchInOtherYears()
    {
        var age = DateMath.Age(Date(2000, 2, 29), Date(2025, 1, 10), Options());

        Assert.Equal(50, age.DaysToNextBirthday);
        Assert.Equal(25, age.TurningAge);
        Assert.Equal("Saturday", age.NextBirthdayWeekday);
    }

    [Fact]
    public void NthWeekdayCountsFromEitherEndAndHasNoImpossibleFifth()
    {
        Assert.Equal(Date(2024, 1, 9), DateMath.NthWeekday(2, 3, 1, 2024, Utc));
        Assert.Equal(Date(2024, 5, 27), DateMath.NthWeekday(-1, 2, 5, 2024, Utc));
        Assert.Null(DateMath.NthWeekday(5, 2, 2, 2024, Utc));
    }

    [Fact]
    public void SpanSplitsIntoCalendarAndClockUnitsEitherWayRound()
    {
        var start = Date(2024, 3, 1, hour: 10);
        var end = Date(2024, 4, 2, hour: 12, minute: 30, second: 15);

        var rows = DateMath.Span(start, end, Options()).Rows;
        Assert.Equal("1mo 1d 2h 30m 15s", Value(rows, "Duration"));
        Assert.Equal("32 days, 2h 30m 15s", Value(rows, "Days, hours, minutes"));
        Assert.Equal("770.5042", Value(rows, "Total hours"));
        Assert.Equal("2,773,815", Value(rows, "Total seconds"));

        var back = DateMath.Span(end, start, Options());
        Assert.Equal("1mo 1d 2h 30m 15s", Value(back.Rows, "Duration"));
        Assert.Equal("The end is before the start", Value(back.Rows, "Direction"));
    }
}

public class TimeTests
{
    [Fact]
    public void AnOvernightShiftTakesItsBreakAndPaysWithOvertime()
    {
        var rows = TimeMath.Duration(new(22, 0), new(6, 30), 15, Num.Parse("20"), Num.Parse("8")).Rows;

        Assert.Equal("8h 15m 00s", Value(rows, "Duration"));
        Assert.Equal("8.25", Value(rows, "Decimal hours"));
        Assert.Equal("Yes", Value(rows, "Crosses midnight"));
        Assert.Equal("8h 30m 00s", Value(rows, "Gross before break"));
        Assert.Equal("0h 15m 00s", Value(rows, "Overtime"));
        Assert.Equal(ResultRow.Tones.Positive, Row(rows, "Overtime").Tone);
        Assert.Equal("165.00", Value(rows, "Pay"));
    }

    [Fact]
    public void PayIsRoundedToCentsAndAShortDayFallsShort()
    {
        var shift = TimeMath.Duration(new(9, 0), new(9, 20), hourlyRate: D("17.5"), standardDayHours: 8);

        Assert.Equal(D("5.83"), shift.Pay);
        Assert.Equal("7h 40m 00s", Value(shift.Rows, "Short of the day"));
        Assert.DoesNotContain(shift.Rows, r => r.Label == "Crosses midnight");
        Assert.Null(TimeMath.Duration(new(9, 0), new(10, 0)).Pay);
    }

    [Fact]
    public void ConvertReadsOneInstantInTwoZonesAndTheDayItMovesTo()
    {
        var tokyo = TimeMath.Convert(Date(2024, 1, 15, hour: 23, minute: 30), Utc, KCalendar.For("Asia/Tokyo")).Rows;
        Assert.Equal("Tue, 16 Jan 2024 · 08:30:00", Value(tokyo, "In Asia/Tokyo"));
        Assert.Equal("+09:00", Value(tokyo, "Difference"));
        Assert.Equal("Next day", Value(tokyo, "Calendar day"));

        var newYork = TimeMath.Convert(Date(2024, 1, 15, hour: 3), Utc, KCalendar.For("America/New_York")).Rows;
        Assert.Equal("Sun, 14 Jan 2024 · 22:00:00", Value(newYork, "In America/New_York"));
        Assert.Equal("−05:00", Value(newYork, "Difference"));
        Assert.Equal("Previous day", Value(newYork, "Calendar day"));
    }
}

public class CalendarGridTests
{
    [Fact]
    public void AMonthRunsMondayFirstWithTheDaysAroundIt()
    {
        var options = DateOptions.For(Utc, holidays: [new Holiday("2024-02-12", "Rose Monday")]);
        var weeks = CalendarGrid.Month(Date(2024, 2, 10), options, Date(2024, 2, 14));

        Assert.Equal(new[] { 5, 6, 7, 8, 9 }, weeks.Select(w => w.IsoWeek));
        var first = weeks[0].Days;
        Assert.Equal((29, false), (first[0].DayNumber, first[0].InPeriod));
        Assert.Equal((1, true), (first[3].DayNumber, first[3].InPeriod));
        Assert.True(first[5].IsWeekend);
        Assert.True(weeks[2].Days[2].IsToday);
        Assert.Equal("Rose Monday", weeks[2].Days[0].HolidayName);
        Assert.False(weeks[2].Days[0].IsWorkday);
    }

    [Theory]
    [InlineData(3, 5)]
    [InlineData(9, 6)]
    public void AMonthStopsAtTheWeekItsLastDayIsIn(int month, int rows) =>
        Assert.Equal(rows, CalendarGrid.Month(Date(2024, month, 1), DateOptions.For(Utc), Date(2024, 1, 1)).Count);

    [Fact]
    public void ThePlannerMarksHolidaysAndWeekendsAndCountsWorkdays()
    {
        var options = DateOptions.For(Utc, holidays: [new Holiday("2024-01-01", "New Year")]);
        var lines = CalendarGrid.PlannerText(2024, options).Split(new[] { "\r\n" }, StringSplitOptions.None);

        Assert.Equal(13, lines.Length);
        Assert.StartsWith("Month\t1\t2\t3\t", lines[0]);
        Assert.EndsWith("\t31\tWorkdays", lines[0]);
        Assert.StartsWith("January\tH\tTu\tWe\tTh\tFr\tW\tW\tMo\t", lines[1]);
        Assert.EndsWith("\t22", lines[1]);
        Assert.EndsWith("\tTh\t\t\t21", lines[2]);
    }
}
