namespace PriraLor.Core;

/// <summary>The Dates tab's sentences about a day and an age, over <see cref="DateMath"/>.</summary>
public static class DayFacts
{
    private static string Days(int n) => $"{Num.Int(n)} day{(n == 1 ? "" : "s")}";

    /// <summary>Where <paramref name="day"/> stands from <paramref name="from"/> in calendar days: "Today", "In 3 days", "3 days ago".</summary>
    public static string DaysAgo(DateTime from, DateTime day) => (day.Date - from.Date).Days switch
    {
        0 => "Today",
        > 0 and var n => $"In {Days(n)}",
        var n => $"{Days(-n)} ago",
    };

    /// <summary>A working day, a weekend day or a saved holiday, with its quarter and the kind of year.</summary>
    public static string DayKind(DateTime day, DateOptions options)
    {
        var facts = DateMath.Facts(day, options);
        var kind = facts.IsWorkday ? "A working day" : NameDay(day, options) is null ? "A weekend day" : "A holiday";
        return $"{kind}, in Q{facts.Quarter} of a {(facts.IsLeapYear ? "leap" : "common")} year";
    }

    /// <summary>The saved holidays nearest before and after the day, with the days between; empty when there are none.</summary>
    public static string NearbyEvents(DateTime day, DateOptions options)
    {
        var cal = options.Calendar;
        var away = options.Holidays.Where(h => h.Date(cal) is not null)
            .Select(h => (h.Name, Days: CalendarKit.DayCount(day, h.Date(cal)!.Value, cal))).Where(h => h.Days != 0).ToList();
        var near = away.Where(h => h.Days < 0).OrderBy(h => h.Days).TakeLast(1).Concat(away.Where(h => h.Days > 0).OrderBy(h => h.Days).Take(1));
        return string.Join(", ", near.Select(h => h.Days > 0 ? $"{h.Name}: in {Days(h.Days)}" : $"{h.Name}: {Days(-h.Days)} ago"));
    }

    /// <summary>The name of the saved holiday on the day, or null.</summary>
    public static string? NameDay(DateTime day, DateOptions options) =>
        options.Holidays.FirstOrDefault(h => h.Key == CalendarKit.DayKey(day, options.Calendar))?.Name;

    /// <summary>"Age: 33 years, 9 months, 22 days", or null when born after <paramref name="on"/>.</summary>
    public static string? Age(DateTime birth, DateTime on, DateOptions options) =>
        on < birth ? null : DateMath.Age(birth, on, options) is var a
            ? $"Age: {a.Years} years, {a.Months} months, {a.Days} days ({Days(a.TotalDays)} lived)" : null;

    /// <summary>The age the next birthday brings and its weekday, on a new line.</summary>
    public static string TurnsNextAt(DateTime birth, DateTime on, DateOptions options) =>
        DateMath.Age(birth, on, options) is { TurningAge: int age, NextBirthdayWeekday: { } weekday }
            ? $"{Environment.NewLine}Turns {age} on a {weekday}" : "";

    /// <summary>The days to the next birthday, on a new line; null when none is found.</summary>
    public static string? ToNextBirthday(DateTime birth, DateTime on, DateOptions options) =>
        DateMath.Age(birth, on, options).DaysToNextBirthday switch
        {
            null => null,
            0 => $"{Environment.NewLine}Birthday today",
            int n => $"{Environment.NewLine}Next birthday in {Days(n)}",
        };
}
