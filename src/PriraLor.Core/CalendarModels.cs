/*
 * Builds calendar grids, month summaries, titles and a tab-separated year planner from dates held
 * as UTC instants, reading every day, month, weekday and week number through a KCalendar so each
 * field follows that context's wall clock. Week and Month assemble rows of DayCell values through
 * Cell, which marks in-period days, today, weekends from the WeekendRule and holiday names by
 * matching day keys. Summary counts weekend and holiday days per month, and Year and PlannerText
 * build on it. WeekendRule keeps a sorted, de-duplicated set of weekday numbers and compares rules
 * by that content.
 */
using System.Globalization;

namespace PriraLor.Core;

public sealed record MonthSummary(int Month, int Year, string Name, int TotalDays,
    int Workdays, int WeekendDays, int Holidays, string FirstWeekday, string LastWeekday);

/// <summary>Pure calendar composition in the context's calendar (no Windows, no UI).</summary>
public static class CalendarGrid
{
    public static string[] WeekdayHeadings(bool shortNames = true)
    {
        // The index 1 + (1 + o) % 7 maps o = 0 to 2 (Monday), o = 5 to 7 (Saturday) and o = 6 to 1
        // (Sunday), so headings run Monday to Sunday, matching the grid order.
        return Enumerable.Range(0, 7)
            .Select(o => shortNames ? CalendarKit.WeekdayShort[1 + (1 + o) % 7]
                                    : CalendarKit.WeekdayLong[1 + (1 + o) % 7]).ToArray();
    }

    /// <summary>Monday 00:00 of the date's week.</summary>
    public static DateTime StartOfWeek(DateTime date, KCalendar calendar)
    {
        DateTime d = calendar.StartOfDay(date);
        // Weekday gives 1..7 for Sun..Sat, so a Sunday steps back (1 - 2 + 7) % 7 = 6 days and a
        // Monday steps back 0. The +7 keeps the value non-negative, and AddDays moves whole
        // wall-clock days, so the result stays at local midnight across DST changes.
        return calendar.AddDays(d, -((calendar.Weekday(d) - KCalendar.FirstWeekday + 7) % 7));
    }

    private static DayCell Cell(DateTime date, bool inPeriod, DateOptions options, DateTime today)
    {
        KCalendar c = options.Calendar;
        string key = CalendarKit.DayKey(date, c);
        // Only the first holiday with a matching key supplies the name when several share a day.
        Holiday? holiday = options.Holidays.FirstOrDefault(h => h.Key == key);
        // Today is matched by day key, so any time on the same local day counts as today.
        return new DayCell(key, date, c.Day(date), c.Month(date), inPeriod,
            key == CalendarKit.DayKey(today, c), options.WeekendRule.IsWeekend(c.Weekday(date)),
            holiday?.Name);
    }

    public static WeekRow Week(DateTime date, DateOptions options, DateTime today)
    {
        KCalendar c = options.Calendar;
        DateTime start = StartOfWeek(date, c);
        // The ISO week number is read from the Monday start, and all seven cells are marked in
        // period.
        return new WeekRow(c.IsoWeek(start), Enumerable.Range(0, 7)
            .Select(o => Cell(c.AddDays(start, o), true, options, today)).ToList());
    }

    public static MonthSummary? Summary(int month, int year, DateOptions options)
    {
        KCalendar c = options.Calendar;
        // When MakeDate yields no date, the month gets no summary, and Year drops it.
        if (CalendarKit.MakeDate(1, month, year, c) is not DateTime first) return null;
        int total = CalendarKit.DaysInMonth(month, year);
        if (CalendarKit.MakeDate(total, month, year, c) is not DateTime last) return null;
        int weekend = DateMath.CountWeekendDays(first, total, options.WeekendRule, c);
        int holidays = DateMath.HolidaysInRange(first, total, options).Count;
        // Workdays is total minus weekend days minus holidays, e.g. 31 - 9 - 2 = 20.
        return new MonthSummary(month, year, CalendarKit.MonthLong[month], total,
            total - weekend - holidays, weekend,
            holidays, CalendarKit.ShortWeekday(first, c), CalendarKit.ShortWeekday(last, c));
    }

    public static IReadOnlyList<MonthSummary> Year(int year, DateOptions options) =>
        Enumerable.Range(1, 12).Select(m => Summary(m, year, options)).Where(s => s is not null)
            .Select(s => s!).ToList();

    public static string Title(CalendarScope scope, DateTime anchor, DateOptions options)
    {
        KCalendar c = options.Calendar;
        switch (scope)
        {
            case CalendarScope.Day: return CalendarKit.LongDate(anchor, c);
            case CalendarScope.Week:
                // The title only reads the first and last cells, Monday and Sunday, so passing the
                // anchor as today has no effect on the text.
                WeekRow w = Week(anchor, options, anchor);
                return $"Week {w.IsoWeek} · {CalendarKit.FullDate(w.Days[0].Date, c)} – " +
                       $"{CalendarKit.FullDate(w.Days[w.Days.Count - 1].Date, c)}";
            case CalendarScope.Month: return Title(anchor, c);
            default: return c.Year(anchor).ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A week step is 7 wall-clock days. If KCalendar's shift goes out of range, it returns the
    /// anchor unchanged.
    /// </summary>
    public static DateTime Shift(DateTime anchor, CalendarScope scope, int step, KCalendar c) =>
        scope == CalendarScope.Day ? c.AddDays(anchor, step)
        : scope == CalendarScope.Week ? c.AddDays(anchor, 7 * step)
        : scope == CalendarScope.Month ? c.AddMonths(anchor, step)
        : c.AddYears(anchor, step);

    public static string PlannerText(int year, DateOptions options)
    {
        KCalendar c = options.Calendar;
        List<string> rows = new List<string> { "Month\t" + string.Join("\t", Enumerable.Range(1, 31)) + "\tWorkdays" };
        foreach (MonthSummary s in Year(year, options))
        {
            List<string> cells = new List<string> { s.Name };
            for (int d = 1; d <= 31; d++)
            {
                // Days past the month's length get empty cells, so every row keeps 33 columns:
                // name, 31 days and workdays.
                if (d > s.TotalDays || CalendarKit.MakeDate(d, s.Month, year, c) is not DateTime date)
                {
                    cells.Add(""); continue;
                }
                string key = CalendarKit.DayKey(date, c);
                bool holiday = options.Holidays.Any(h => h.Key == key);
                // A holiday shows H even on a weekend day, weekends show W, and other days show
                // the first two letters of the short weekday name.
                cells.Add(holiday ? "H" : options.WeekendRule.IsWeekend(c.Weekday(date)) ? "W"
                    : CalendarKit.ShortWeekday(date, c).Substring(0, 2));
            }
            cells.Add(s.Workdays.ToString(CultureInfo.InvariantCulture));
            rows.Add(string.Join("\t", cells));
        }
        return string.Join("\r\n", rows);
    }

    /// <summary>Outside days included (Monday-first), in the context's calendar.</summary>
    public static IReadOnlyList<WeekRow> Month(DateTime date, DateOptions options, DateTime today)
    {
        KCalendar c = options.Calendar;
        int year = c.Year(date), m = c.Month(date);
        if (CalendarKit.MakeDate(1, m, year, c) is not DateTime first) return Array.Empty<WeekRow>();
        int daysIn = CalendarKit.DaysInMonth(m, year);
        // The grid starts on the Monday on or before the 1st, so leading days of the previous
        // month appear with inPeriod false.
        DateTime start = StartOfWeek(first, c);
        List<WeekRow> weeks = new List<WeekRow>();
        while (weeks.Count < 6)
        {
            List<DayCell> week = new List<DayCell>();
            for (int k = 0; k < 7; k++)
            {
                DateTime d = c.AddDays(start, k);
                week.Add(Cell(d, c.Month(d) == m && c.Year(d) == year, options, today));
            }
            weeks.Add(new WeekRow(c.IsoWeek(start), week));
            start = c.AddDays(start, 7);
            // Rows stop once the row's Sunday falls outside the month or reaches its last day. A
            // month ending on a Sunday therefore gets no trailing row, and the loop never builds
            // more than six rows.
            if (c.Month(week[week.Count - 1].Date) != m || week[week.Count - 1].DayNumber >= daysIn) break;
        }
        return weeks;
    }

    public static string Title(DateTime anchor, KCalendar calendar) =>
        $"{CalendarKit.MonthLong[calendar.Month(anchor)]} {calendar.Year(anchor)}";

    public static DateTime Shift(DateTime anchor, int months, KCalendar calendar) =>
        calendar.AddMonths(anchor, months);
}

/// <summary>Weekend days of the week (1 = Sunday .. 7 = Saturday), per context.</summary>
public sealed class WeekendRule : IEquatable<WeekendRule>
{
    public static readonly WeekendRule SatSun = new WeekendRule(new[] { 7, 1 });
    public static readonly WeekendRule FriSat = new WeekendRule(new[] { 6, 7 });
    public static readonly WeekendRule FriSun = new WeekendRule(new[] { 6, 1 });
    public static readonly WeekendRule FriOnly = new WeekendRule(new[] { 6 });
    public static readonly WeekendRule SunOnly = new WeekendRule(new[] { 1 });
    public static readonly WeekendRule None = new WeekendRule(Array.Empty<int>());

    public WeekendRule(IEnumerable<int> days)
    {
        // Values outside 1..7 are dropped, and duplicates and order are removed, so new[] { 7, 1 }
        // and new[] { 1, 7 } become the same rule.
        _days = days.Where(d => d >= 1 && d <= 7).Distinct().OrderBy(d => d).ToArray();
    }

    public IReadOnlyList<int> Days => _days;

    private readonly int[] _days;

    public sealed record Preset(string Id, string Name, WeekendRule Rule);

    public static readonly IReadOnlyList<Preset> Presets = new[]
    {
        new Preset("sat-sun", "Saturday & Sunday", SatSun),
        new Preset("fri-sat", "Friday & Saturday (Gulf)", FriSat),
        new Preset("fri-sun", "Friday & Sunday", FriSun),
        new Preset("fri", "Friday only", FriOnly),
        new Preset("sun", "Sunday only", SunOnly),
        new Preset("none", "No weekend (7-day week)", None)
    };

    /// <summary>
    /// An unknown id falls back to Saturday and Sunday.
    /// </summary>
    public static WeekendRule ForPreset(string id) =>
        Presets.FirstOrDefault(p => p.Id == id)?.Rule ?? SatSun;

    public bool IsWeekend(int weekday) => Array.IndexOf(_days, weekday) >= 0;

    /// <summary>
    /// The names follow the sorted numbers, so Sunday is listed before Saturday.
    /// </summary>
    public string Summary => _days.Length == 0 ? "No weekend"
                             : string.Join(" + ", _days.Select(d => CalendarKit.WeekdayShort[d]));

    /// <summary>
    /// Equality compares the normalized arrays, and GetHashCode folds the same sequence, so equal
    /// rules hash alike. An empty rule hashes to 17.
    /// </summary>
    public bool Equals(WeekendRule? other) => other is not null && _days.SequenceEqual(other._days);
    public override bool Equals(object? obj) => Equals(obj as WeekendRule);
    public override int GetHashCode() => _days.Aggregate(17, (h, d) => h * 31 + d);
}
