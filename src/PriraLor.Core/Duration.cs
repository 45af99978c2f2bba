namespace PriraLor.Core;

/// <summary>
/// Options for date-span arithmetic.
/// </summary>
/// <param name="IncludeEndDate">Count the end date itself as well.</param>
/// <param name="WeekendRule">Which days count as weekend for workdays and weekend days.</param>
/// <param name="Calendar">Calendar and time zone.</param>
public sealed record DateOptions(bool IncludeEndDate, WeekendRule WeekendRule, KCalendar Calendar,
    IReadOnlyList<Holiday>? HolidayList = null)
{
    /// <summary>Options whose weekend rule defaults to Saturday and Sunday.</summary>
    public static DateOptions For(KCalendar calendar, bool includeEndDate = false,
        WeekendRule? rule = null, IReadOnlyList<Holiday>? holidays = null)
        => new(includeEndDate, rule ?? WeekendRule.SatSun, calendar, holidays);

    /// <summary>Never null: options built without a holiday list read as an empty list, not a NullReferenceException.</summary>
    public IReadOnlyList<Holiday> Holidays => HolidayList ?? [];
}

/// <summary>A span between two date-times under one of the PriraLor calendars.</summary>
public sealed class Duration
{
    public DateTime Start, End, EffectiveEnd;
    public bool Reversed;
    public DateOptions Options = null!;

    public int TotalDays, Years, Months, Days, TotalMonths, TotalWeeks, RemainderDays;
    public int Workdays, WeekendDays;
    public IReadOnlyList<Holiday> ExcludedHolidays = [];
    public long ElapsedSeconds;

    /// <summary>
    /// The long literal keeps the product from overflowing int. A span of 30,000 days is
    /// 2,592,000,000 seconds, past int.MaxValue.
    /// </summary>
    public long NominalSeconds => TotalDays * 86400L;
    /// <summary>
    /// Only the net gap counts. Two changes that cancel out inside the span leave this false.
    /// </summary>
    public bool HasDstShift => ElapsedSeconds != NominalSeconds;

    /// <summary>
    /// "X years, Y months, Z days" - zero units dropped rather than printed
    /// as "0 months".
    /// </summary>
    public string CalendarPhrase
    {
        get
        {
            var parts = new List<string>();
            if (Years != 0) parts.Add($"{Years} year{(Math.Abs(Years) == 1 ? "" : "s")}");
            if (Months != 0) parts.Add($"{Months} month{(Math.Abs(Months) == 1 ? "" : "s")}");
            // Days is kept when nothing else was added, so an all-zero span reads "0 days" rather
            // than an empty string. 1 year, 0 months, 3 days reads "1 year, 3 days".
            if (Days != 0 || parts.Count == 0) parts.Add($"{Days} day{(Math.Abs(Days) == 1 ? "" : "s")}");
            return string.Join(", ", parts);
        }
    }

    public IReadOnlyList<ResultRow> Rows
    {
        get
        {
            KCalendar cal = Options.Calendar;
            var rows = new List<ResultRow>
            {
                new("Total days", Num.Int(TotalDays),
                    Options.IncludeEndDate ? "end date included" : "end date not included",
                    ResultRow.Weights.Headline),
                new("Calendar breakdown", CalendarPhrase, null, ResultRow.Weights.Headline),
                new("Workdays", Num.Int(Workdays), $"weekend: {Options.WeekendRule.Summary}" +
                    (ExcludedHolidays.Count > 0 ? $", {ExcludedHolidays.Count} holiday{(ExcludedHolidays.Count == 1 ? "" : "s")} excluded" : ""), ResultRow.Weights.Headline),
                new("From", CalendarKit.LongDate(Start, cal), null, ResultRow.Weights.Primary),
                new("To", CalendarKit.LongDate(End, cal), null, ResultRow.Weights.Primary),
                new("Weeks and days", $"{Num.Int(TotalWeeks)} week{(TotalWeeks == 1 ? "" : "s")} {RemainderDays} day{(RemainderDays == 1 ? "" : "s")}",
                    null, ResultRow.Weights.Primary),
                new("Total weeks", Num.String(Num.Round(Num.Divide(TotalDays, 7) ?? Dec.Zero, 4), 4, grouping: true),
                    null, ResultRow.Weights.Primary),
                new("Total months", Num.Int(TotalMonths), "whole calendar months", ResultRow.Weights.Primary),
                new("Weekend days", Num.Int(WeekendDays), null, ResultRow.Weights.Primary),
                // Calendar days, not real 24-hour periods: raw seconds
                // disagree with the reported day count by exactly one hour
                // whenever a daylight-saving boundary falls inside the span.
                new("Hours", Num.Int((long)TotalDays * 24), null, ResultRow.Weights.Detail),
                new("Minutes", Num.Int((long)TotalDays * 1440), null, ResultRow.Weights.Detail),
                new("Seconds", Num.Int(NominalSeconds), null, ResultRow.Weights.Detail),
            };
            // The holiday row goes straight after Weekend days, found by its label text. If that
            // label changes, FindIndex returns -1 and the row is inserted at index 0, above the
            // headline rows.
            if (ExcludedHolidays.Count > 0)
                rows.Insert(rows.FindIndex(r => r.Label == "Weekend days") + 1, new(
                    "Holidays in range",
                    string.Join(", ", ExcludedHolidays.Select(h => h.Name)),
                    $"{ExcludedHolidays.Count} working day{(ExcludedHolidays.Count == 1 ? "" : "s")} removed",
                    ResultRow.Weights.Primary));
            if (HasDstShift)
            {
                // Positive when the real span is longer than TotalDays whole days. Example: ten
                // days across a spring-forward change give 860,400 elapsed against 864,000 nominal
                // seconds. The offset is -3,600, so the row reads a minus sign plus one hour.
                long offset = ElapsedSeconds - NominalSeconds;
                rows.Add(new("Daylight-saving shift",
                    (offset > 0 ? "+" : "−") + DateMath.Hms(Math.Abs(offset)),
                    "real elapsed time is " + DateMath.Dhms(ElapsedSeconds) + " in " + cal.ZoneId,
                    ResultRow.Weights.Detail));
            }
            if (Reversed)
                rows.Add(new("Direction", "End date is before start date",
                    "counts are shown as magnitudes", ResultRow.Weights.Detail));
            return rows;
        }
    }
}
