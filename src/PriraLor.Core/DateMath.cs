/*
 * Calendar calculators for the Date blocks: the span between two dates, moving a date by mixed
 * units, facts about one day, ages, nth and upcoming weekdays, and instant-to-instant spans. Every
 * calculation takes its calendar, weekend rule and holiday list from a DateOptions value. Day
 * stepping, weekday numbers and unit differences are left to KCalendar and CalendarKit. Between,
 * Shift, AddWorkdays and IsWorkday share the working-day logic, since CountWeekendDays,
 * HolidaysInRange, AddWorkdays and IsWorkday all consult the same WeekendRule and holiday Keys.
 * Each calculator returns a record that only holds numbers, and its Rows getter turns them into
 * labelled ResultRow entries for the result panel each time it is read.
 */
namespace PriraLor.Core;

/// <summary>Date arithmetic and the other Date-block calculators, kept in one place so the
/// behaviour is stated once and provable in one place.</summary>
public static class DateMath
{
    /// <summary>The period between two dates, from both sides — the number days are worth.
    /// Order is automatic: the earlier date is always the start.</summary>
    public static Duration Between(DateTime rawStart, DateTime rawEnd, DateOptions options)
    {
        // Both dates are cut to the start of their day in the options' calendar before comparing,
        // so times of day never change the count, and a swapped pair gives the same span with
        // Reversed set.
        KCalendar cal = options.Calendar;
        DateTime s0 = cal.StartOfDay(rawStart);
        DateTime e0 = cal.StartOfDay(rawEnd);
        bool reversed = e0 < s0;
        DateTime start = reversed ? e0 : s0;
        DateTime end = reversed ? s0 : e0;
        // Including the end date pushes the exclusive end one day later, so every count taken
        // against effectiveEnd gains the end day itself, while End keeps the date as entered.
        DateTime effectiveEnd = options.IncludeEndDate ? cal.AddDays(end, 1) : end;

        int total = CalendarKit.DayCount(start, effectiveEnd, cal);

        // Years, then months, then days are peeled off in turn, each measured from the date
        // reached after adding the larger unit: 15 Jan 2024 to 20 Mar 2025 gives 1 year, then 15
        // Jan 2025 to 20 Mar is 2 months, then 15 Mar to 20 Mar is 5 days, or 6 with
        // IncludeEndDate.
        int years = cal.Difference(KCalendar.Unit.Year, start, effectiveEnd);
        DateTime afterYears = cal.AddYears(start, years);
        int months = cal.Difference(KCalendar.Unit.Month, afterYears, effectiveEnd);
        DateTime afterMonths = cal.AddMonths(afterYears, months);
        int days = cal.Difference(KCalendar.Unit.Day, afterMonths, effectiveEnd);

        // Weekend days and holidays are counted over the same run of total days from start, and
        // HolidaysInRange drops holidays that fall on a weekend, so no day is subtracted twice
        // when working out workdays.
        int weekendDays = CountWeekendDays(start, total, options.WeekendRule, cal);
        List<Holiday> holidays = HolidaysInRange(start, total, options);
        int workdays = total - weekendDays - holidays.Count;

        // TotalWeeks and RemainderDays split the same total, so 17 days is 2 weeks and 3 days.
        // ElapsedSeconds measures start to effectiveEnd, rounded to whole seconds.
        return new Duration
        {
            Start = start,
            End = end,
            EffectiveEnd = effectiveEnd,
            Reversed = reversed,
            Options = options,
            TotalDays = total,
            Years = years,
            Months = months,
            Days = days,
            TotalMonths = cal.Difference(KCalendar.Unit.Month, start, effectiveEnd),
            TotalWeeks = total / 7,
            RemainderDays = total % 7,
            Workdays = workdays,
            WeekendDays = weekendDays,
            ExcludedHolidays = holidays,
            ElapsedSeconds = (long)Math.Round((effectiveEnd - start).TotalSeconds),
        };
    }

    /// <summary>The number of the <paramref name="days"/> days starting at
    /// <paramref name="start"/> that fall on a weekend under the rule.</summary>
    public static int CountWeekendDays(DateTime start, int days, WeekendRule rule, KCalendar calendar)
    {
        // No days or an empty weekend rule means nothing to count, and this also keeps a negative
        // days value out of the arithmetic below.
        if (days <= 0 || rule.Days.Count == 0)
        {
            return 0;
        }
        // Each full week holds every weekday once, so it adds rule.Days.Count. Only the leftover
        // days % 7 days are checked one by one, starting at the weekday number of start.
        int first = calendar.Weekday(start);
        int count = (days / 7) * rule.Days.Count;
        for (int i = 0; i < days % 7; i++)
        {
            // Wraps weekday numbers 1..7, so from first = 6, i = 2 gives ((5 + 2) % 7) + 1 = 1.
            // Example: 10 days from a Monday under a Saturday/Sunday rule is 1 full week (2 days)
            // plus Monday to Wednesday (none), so 2.
            if (rule.IsWeekend(((first - 1 + i) % 7) + 1))
            {
                count += 1;
            }
        }
        return count;
    }

    /// <summary>Hours, minutes and seconds of an exact whole-second amount.</summary>
    public static string Hms(long totalSeconds)
    {
        // Works on the magnitude and prints the minus sign separately. Hours are neither padded
        // nor capped, while minutes and seconds take two digits: 3725 gives 1h 02m 05s, and -3725
        // gives the same with a minus in front.
        long a = Math.Abs(totalSeconds);
        return $"{(totalSeconds < 0 ? "−" : "")}{a / 3600}h {a % 3600 / 60:00}m {a % 60:00}s";
    }

    /// <summary>An exact amount as days, then hours, minutes and seconds.</summary>
    public static string Dhms(long totalSeconds)
    {
        long a = Math.Abs(totalSeconds);
        // Whole days are split off first, and under one day the result is just the Hms form of the
        // remainder with the sign.
        long days = a / 86400;
        long rest = a % 86400;
        string sign = totalSeconds < 0 ? "−" : "";
        if (days == 0)
        {
            return sign + Hms(rest);
        }
        // 90061 seconds is 1 day with 3661 seconds left, shown as 1 day, 1h 01m 01s, with the day
        // count formatted through Num.Int.
        return $"{sign}{Num.Int(days)} {(days == 1 ? "day" : "days")}, " +
               $"{rest / 3600}h {rest % 3600 / 60:00}m {rest % 60:00}s";
    }

    /// <summary>The holidays that fall within a span — on a weekday (when weekends count as
    /// time off) and once per name (never twice) — in date order.</summary>
    public static List<Holiday> HolidaysInRange(DateTime start, int days, DateOptions options)
    {
        List<Holiday> found = new();
        // An empty span or an empty holiday list returns the new empty list without scanning.
        if (days <= 0 || options.Holidays.Count == 0)
        {
            return found;
        }
        KCalendar cal = options.Calendar;
        // The span is half-open, so a holiday on start counts and one on start plus days does not.
        // This covers the same days CountWeekendDays checks for the same start and days.
        DateTime end = cal.AddDays(start, days);
        HashSet<string> counted = new();
        foreach (Holiday holiday in options.Holidays)
        {
            // Only accepted holidays record their Key, so an entry rejected below does not block a
            // later one with the same Key.
            if (counted.Contains(holiday.Key))
            {
                continue;
            }
            // A holiday whose Date returns null for this calendar is treated as outside the span.
            DateTime? when = holiday.Date(cal);
            if (when is null || when.Value < start || when.Value >= end)
            {
                continue;
            }
            // Holidays on a weekend are skipped because Between already subtracts those days as
            // weekend days under the same rule.
            if (options.WeekendRule.IsWeekend(cal.Weekday(when.Value)))
            {
                continue;
            }
            counted.Add(holiday.Key);
            found.Add(holiday);
        }
        // The result is sorted by Key with ordinal string comparison, not kept in the order of
        // options.Holidays.
        return found.OrderBy(h => h.Key, StringComparer.Ordinal).ToList();
    }

    /// <summary>How the Date +/– Date block adds and subtracts.</summary>
    public enum Unit
    {
        /// <summary>
        /// Shift applies units in the order Enum.GetValues returns them, which here is this
        /// declaration order. Reordering these members changes the order in which Shift applies
        /// terms, and so can change results near month ends.
        /// </summary>
        Years, Months, Weeks, Days, Workdays, Hours, Minutes, Seconds,
    }

    /// <summary>One term on the formula side: an unit and a signed amount.</summary>
    public sealed record Term(Unit Unit, int Amount);

    /// <summary>The result of walking a base date through a list of terms — the date, the
    /// signed days it moved, and why.</summary>
    public sealed record ShiftResult(
        DateTime Base,
        DateTime Result,
        IReadOnlyList<Term> Terms,
        bool Subtracting,
        DateOptions Options,
        int DaysMoved,
        int? ClampedFromDay)
    {
        /// <summary>The result panel rows.</summary>
        public IReadOnlyList<ResultRow> Rows
        {
            get
            {
                KCalendar cal = Options.Calendar;
                // Lists each nonzero term as given, with the unit name lowercased, such as 3
                // months. Terms are shown unsummed, so 2 days and -2 days both appear even though
                // they cancel, and an all-zero list shows nothing.
                string pieces = string.Join(", ", Terms.Where(t => t.Amount != 0)
                    .Select(t => $"{t.Amount} {t.Unit.ToString().ToLowerInvariant()}"));
                List<ResultRow> rows = new()
                {
                    new ResultRow("Result", CalendarKit.LongDate(Result, cal), null, ResultRow.Weights.Headline, ResultRow.Tones.Neutral),
                    new ResultRow("Day of week", CalendarKit.LongWeekday(Result, cal), null, ResultRow.Weights.Headline, ResultRow.Tones.Neutral),
                    new ResultRow("Short form", CalendarKit.FullDate(Result, cal), null, ResultRow.Weights.Primary, ResultRow.Tones.Neutral),
                    new ResultRow("Starting from", CalendarKit.LongDate(Base, cal), null, ResultRow.Weights.Primary, ResultRow.Tones.Neutral),
                    new ResultRow(Subtracting ? "Subtracted" : "Added", pieces.Length == 0 ? "nothing" : pieces, null, ResultRow.Weights.Primary, ResultRow.Tones.Neutral),
                    new ResultRow("Net days moved", Num.Int(DaysMoved), null, ResultRow.Weights.Primary, ResultRow.Tones.Neutral),
                };
                // The Time of day row appears only when the result's wall-clock hour or minute is
                // not zero, as after hour or minute terms. Seconds alone do not add it.
                DateTime wall = cal.Wall(Result);
                if (wall.Hour != 0 || wall.Minute != 0)
                {
                    rows.Add(new ResultRow("Time of day", CalendarKit.Clock(Result, cal, true), null, ResultRow.Weights.Primary, ResultRow.Tones.Neutral));
                }
                // ClampedFromDay holds the day of month that was asked for when a year or month
                // move landed on a different day.
                if (ClampedFromDay is int original)
                {
                    rows.Add(new ResultRow("Clamped to month end", $"day {original} does not exist in that month",
                        "the result was pulled back to the last valid day", ResultRow.Weights.Detail, ResultRow.Tones.Neutral));
                }
                return rows;
            }
        }
    }

    /// <summary>Walks a base date through a list of add/subtract terms. Terms apply year,
    /// month, week, day, then workday, then hour, minute, second — and negate together when
    /// <paramref name="subtracting"/> is set. A year or month move that lands past the end of
    /// its month is pulled back to the last day ("Stick to month end", always on).</summary>
    public static ShiftResult Shift(DateTime @base, IReadOnlyList<Term> terms, bool subtracting, DateOptions options)
    {
        KCalendar cal = options.Calendar;
        // One sign flips every term at once, so subtracting 1 month and 2 days moves back by both.
        int sign = subtracting ? -1 : 1;
        DateTime d = @base;
        int? clampedFrom = null;
        foreach (Unit unit in Enum.GetValues<Unit>())
        {
            // Terms of one unit are summed first, and a net zero skips that unit entirely.
            int amount = terms.Where(t => t.Unit == unit).Sum(t => t.Amount);
            if (amount == 0)
            {
                continue;
            }
            int delta = amount * sign;
            switch (unit)
            {
                case Unit.Workdays:
                    // Workdays run through AddWorkdays after the calendar units, so weekends and
                    // holidays are judged from the date already moved by years, months, weeks and
                    // days.
                    d = AddWorkdays(d, delta, options);
                    break;
                case Unit.Years:
                case Unit.Months:
                    // The day of month before the move is compared with the day after, so 31
                    // January plus 1 month landing on 28 or 29 February records 31. Only the
                    // latest clamp is kept, and a later unclamped move does not clear it.
                    int requestedDay = cal.Day(d);
                    DateTime moved = unit == Unit.Years ? cal.AddYears(d, delta) : cal.AddMonths(d, delta);
                    if (cal.Day(moved) != requestedDay)
                    {
                        clampedFrom = requestedDay;
                    }
                    d = moved;
                    break;
                case Unit.Weeks:
                    d = cal.AddDays(d, delta * 7);
                    break;
                case Unit.Days:
                    d = cal.AddDays(d, delta);
                    break;
                case Unit.Hours:
                    // Hours, minutes and seconds use DateTime arithmetic directly rather than the
                    // calendar, adding exact time to the current value.
                    d = d.AddHours(delta);
                    break;
                case Unit.Minutes:
                    d = d.AddMinutes(delta);
                    break;
                default:
                    d = d.AddSeconds(delta);
                    break;
            }
        }
        // DaysMoved is CalendarKit.DayCount from the base to the final date, so it reflects the
        // net effect of every term, not only the day terms.
        return new ShiftResult(@base, d, terms, subtracting, options, CalendarKit.DayCount(@base, d, cal), clampedFrom);
    }

    /// <summary>Moves a date by working days: weekends and holidays are skipped, never
    /// counted. A negative move goes back in time; a zero move returns the date.</summary>
    public static DateTime AddWorkdays(DateTime date, int count, DateOptions options)
    {
        // A zero count returns the input unchanged, including its time of day.
        if (count == 0)
        {
            return date;
        }
        KCalendar cal = options.Calendar;
        int step = count > 0 ? 1 : -1;
        int remaining = Math.Abs(count);
        int guard = 0;
        // The guard caps the loop at ten steps per workday plus 3650, so 5 workdays allow 3700
        // steps. If the options leave no working day, the loop stops there and returns the cursor
        // with workdays still owed.
        int guardMax = Math.Abs(count) * 10 + 3650;
        // Holiday Keys are matched against CalendarKit.DayKey of each day, and holding them in a
        // set makes each step one lookup.
        HashSet<string> holidayKeys = new(options.Holidays.Select(h => h.Key));
        DateTime cursor = date;
        while (remaining > 0 && guard < guardMax)
        {
            guard++;
            // The start date is never counted because the first step moves off it. Friday plus 1
            // with a Saturday/Sunday weekend skips Saturday and Sunday and stops on Monday, and
            // Monday minus 1 lands on the Friday before.
            cursor = cal.AddDays(cursor, step);
            if (options.WeekendRule.IsWeekend(cal.Weekday(cursor)))
            {
                continue;
            }
            if (holidayKeys.Contains(CalendarKit.DayKey(cursor, cal)))
            {
                continue;
            }
            remaining -= 1;
        }
        return cursor;
    }

    /// <summary>Whether a date counts as a working day under the options.</summary>
    public static bool IsWorkday(DateTime date, DateOptions options)
    {
        KCalendar cal = options.Calendar;
        // This is the same test AddWorkdays applies to each day: a weekend day fails first, and
        // otherwise the day fails if any holiday Key equals its DayKey.
        if (options.WeekendRule.IsWeekend(cal.Weekday(date)))
        {
            return false;
        }
        string key = CalendarKit.DayKey(date, cal);
        return !options.Holidays.Any(h => h.Key == key);
    }

    /// <summary>Everything the Day Facts block shows about one date.</summary>
    public sealed record DayFacts(
        DateTime Date,
        DateOptions Options,
        int WeekdayNumber,
        int DayOfYear,
        int DaysRemainingInYear,
        int IsoWeek,
        int IsoWeekYear,
        int WeekOfMonth,
        int Quarter,
        int DaysInMonth,
        bool IsLeapYear,
        bool IsWorkday,
        int JulianDay,
        long UnixTime,
        int DaysFromToday)
    {
        /// <summary>The result panel rows.</summary>
        public IReadOnlyList<ResultRow> Rows
        {
            get
            {
                KCalendar cal = Options.Calendar;
                // WeekdayNumber indexes CalendarKit.WeekdayLong and WeekdayShort directly.
                List<ResultRow> rows = new()
                {
                    new ResultRow("Day of week", CalendarKit.WeekdayLong[WeekdayNumber], CalendarKit.WeekdayShort[WeekdayNumber], ResultRow.Weights.Headline, ResultRow.Tones.Neutral),
                    new ResultRow("Date", CalendarKit.LongDate(Date, cal), null, ResultRow.Weights.Headline, ResultRow.Tones.Neutral),
                    new ResultRow("Working day", IsWorkday ? "Yes" : "No",
                        "weekend: " + Options.WeekendRule.Summary, ResultRow.Weights.Headline, ResultRow.Tones.Neutral),
                    new ResultRow("Day of year", $"{DayOfYear} of {(IsLeapYear ? 366 : 365)}",
                        $"{DaysRemainingInYear} day{(DaysRemainingInYear == 1 ? "" : "s")} left in the year", ResultRow.Weights.Primary, ResultRow.Tones.Neutral),
                    new ResultRow("ISO week", $"Week {IsoWeek} of {IsoWeekYear}", "ISO-8601, weeks start Monday", ResultRow.Weights.Primary, ResultRow.Tones.Neutral),
                    new ResultRow("Week of month", WeekOfMonth.ToString(System.Globalization.CultureInfo.InvariantCulture), null, ResultRow.Weights.Primary, ResultRow.Tones.Neutral),
                    new ResultRow("Quarter", $"Q{Quarter}", null, ResultRow.Weights.Primary, ResultRow.Tones.Neutral),
                    new ResultRow("Days in month", DaysInMonth.ToString(System.Globalization.CultureInfo.InvariantCulture), null, ResultRow.Weights.Primary, ResultRow.Tones.Neutral),
                    new ResultRow("Leap year", IsLeapYear ? "Yes" : "No", null, ResultRow.Weights.Primary, ResultRow.Tones.Neutral),
                };
                // A positive DaysFromToday is shown as a future date and a negative one as a past
                // date, with singular wording at exactly 1 day either way.
                if (DaysFromToday == 0)
                {
                    rows.Add(new ResultRow("Relative to today", "Today", null, ResultRow.Weights.Primary, ResultRow.Tones.Neutral));
                }
                else if (DaysFromToday > 0)
                {
                    rows.Add(new ResultRow("Relative to today", $"in {Num.Int(DaysFromToday)} day{(DaysFromToday == 1 ? "" : "s")}", null, ResultRow.Weights.Primary, ResultRow.Tones.Neutral));
                }
                else
                {
                    rows.Add(new ResultRow("Relative to today", $"{Num.Int(-DaysFromToday)} day{(DaysFromToday == -1 ? "" : "s")} ago", null, ResultRow.Weights.Primary, ResultRow.Tones.Neutral));
                }
                rows.Add(new ResultRow("Unix timestamp", UnixTime.ToString(System.Globalization.CultureInfo.InvariantCulture), "seconds at local midnight", ResultRow.Weights.Detail, ResultRow.Tones.Neutral));
                rows.Add(new ResultRow("Julian day number", Num.Int(JulianDay), null, ResultRow.Weights.Detail, ResultRow.Tones.Neutral));
                return rows;
            }
        }
    }

    /// <summary>Day Facts for one date.</summary>
    public static DayFacts Facts(DateTime rawDate, DateOptions options, DateTime? today = null)
    {
        KCalendar cal = options.Calendar;
        // The date is cut to the start of its day, and wall supplies its year, month and day in
        // the options' calendar for the arithmetic below.
        DateTime date = cal.StartOfDay(rawDate);
        DateTime wall = cal.Wall(date);
        int year = wall.Year;
        int month = wall.Month;
        int day = wall.Day;
        bool leap = CalendarKit.IsLeapYear(year);

        // Julian Day Number (integer JD at noon UT) for the Gregorian date.
        int a = (14 - month) / 12;
        // a is 1 for January and February and 0 otherwise, so the year is counted from March with
        // the leap day at its end, and mm runs from 0 for March to 11 for February.
        int yy = year + 4800 - a;
        int mm = month + (12 * a) - 3;
        // Worked for 1 January 2000: a = 1, yy = 6799, mm = 10, so 1 + 306 + 2481635 + 1699 - 67 +
        // 16 - 32045 = 2451545.
        int julian = day + ((153 * mm) + 2) / 5 + (365 * yy) + (yy / 4) - (yy / 100) + (yy / 400) - 32045;

        // 31 December gives 0 days left in both leap and common years.
        int daysRemaining = (leap ? 366 : 365) - wall.DayOfYear;
        // ISO week and ISO week-year come from wall and can fall in a neighbouring year, so 1
        // January 2021 is week 53 of 2020. Quarter maps month 7 to (6 / 3) + 1 = 3. DaysFromToday
        // counts from today, or from DateTime.UtcNow when no today is passed, to the date.
        return new DayFacts(
            date,
            options,
            cal.Weekday(date),
            wall.DayOfYear,
            daysRemaining,
            System.Globalization.ISOWeek.GetWeekOfYear(wall),
            System.Globalization.ISOWeek.GetYear(wall),
            CalendarKit.WeekOfMonth(date, cal),
            (month - 1) / 3 + 1,
            CalendarKit.DaysInMonth(month, year),
            leap,
            IsWorkday(date, options),
            julian,
            (long)Math.Round((date - DateTime.UnixEpoch).TotalSeconds),
            CalendarKit.DayCount(today ?? DateTime.UtcNow, date, cal));
    }

    /// <summary>An age in years, months and days, with totals and the next birthday.</summary>
    public sealed record AgeResult(
        int Years,
        int Months,
        int Days,
        int TotalDays,
        int TotalWeeks,
        int TotalMonths,
        string BornOn,
        int? DaysToNextBirthday,
        string? NextBirthdayWeekday,
        int? TurningAge)
    {
        /// <summary>The result panel rows.</summary>
        public IReadOnlyList<ResultRow> Rows
        {
            get
            {
                // Total hours multiplies by 24L, so the product is computed as a long.
                List<ResultRow> rows = new()
                {
                    new ResultRow("Age", $"{Years} years, {Months} months, {Days} days", null, ResultRow.Weights.Headline, ResultRow.Tones.Neutral),
                    new ResultRow("Born on a", BornOn, null, ResultRow.Weights.Headline, ResultRow.Tones.Neutral),
                    new ResultRow("Total days lived", Num.Int(TotalDays), null, ResultRow.Weights.Primary, ResultRow.Tones.Neutral),
                    new ResultRow("Total weeks", Num.Int(TotalWeeks), null, ResultRow.Weights.Primary, ResultRow.Tones.Neutral),
                    new ResultRow("Total months", Num.Int(TotalMonths), null, ResultRow.Weights.Primary, ResultRow.Tones.Neutral),
                    new ResultRow("Total hours", Num.Int(TotalDays * 24L), null, ResultRow.Weights.Detail, ResultRow.Tones.Neutral),
                };
                // The Next birthday row is added only when Age found a birthday. It goes in at
                // index 2, after Age and Born on a, and a zero count shows as today.
                if (DaysToNextBirthday is int toNext && NextBirthdayWeekday != null && TurningAge != null)
                {
                    rows.Insert(2, new ResultRow("Next birthday",
                        toNext == 0 ? "Today 🎉" : $"in {Num.Int(toNext)} day{(toNext == 1 ? "" : "s")}",
                        $"turning {TurningAge}, on a {NextBirthdayWeekday}", ResultRow.Weights.Headline, ResultRow.Tones.Neutral));
                }
                return rows;
            }
        }
    }

    /// <summary>Age from a birth date to a reference date.</summary>
    public static AgeResult Age(DateTime rawBirth, DateTime rawReference, DateOptions options)
    {
        KCalendar cal = options.Calendar;
        // Birth and reference are both cut to the start of day. The years, months and days walk
        // matches Between, but with no swapping and no end-date option.
        DateTime birth = cal.StartOfDay(rawBirth);
        DateTime reference = cal.StartOfDay(rawReference);
        int years = cal.Difference(KCalendar.Unit.Year, birth, reference);
        DateTime afterYears = cal.AddYears(birth, years);
        int months = cal.Difference(KCalendar.Unit.Month, afterYears, reference);
        int days = cal.Difference(KCalendar.Unit.Day, cal.AddMonths(afterYears, months), reference);
        int totalDays = CalendarKit.DayCount(birth, reference, cal);

        DateTime wall = cal.Wall(birth);
        DateTime refWall = cal.Wall(reference);
        int? daysToNext = null, turningAge = null;
        string? nextWeekday = null;
        // Tries the birthday in the reference year and up to 8 years after, never past year 9999,
        // stopping at the first one on or after the reference. If none qualifies, all three
        // next-birthday values stay null.
        for (int year = refWall.Year; year <= refWall.Year + 8 && year <= 9999; year++)
        {
            int day = wall.Day;
            int month = wall.Month;
            // A 29 February birthday falls on 1 March in non-leap years. Born 29 Feb 2000 with a
            // reference of 1 June 2023, 1 March 2023 is skipped as past and 29 Feb 2024 is taken,
            // turning 24.
            if (month == 2 && day == 29 && !CalendarKit.IsLeapYear(year))
            {
                month = 3;
                day = 1;
            }
            // A date that CalendarKit.MakeDate cannot build is skipped, and the next year is
            // tried.
            if (CalendarKit.MakeDate(day, month, year, cal) is not DateTime candidate)
            {
                continue;
            }
            candidate = cal.StartOfDay(candidate);
            // A birthday equal to the reference is kept, which gives 0 days to the next one.
            if (candidate < reference)
            {
                continue;
            }
            daysToNext = CalendarKit.DayCount(reference, candidate, cal);
            nextWeekday = CalendarKit.LongWeekday(candidate, cal);
            turningAge = cal.Difference(KCalendar.Unit.Year, birth, candidate);
            break;
        }

        return new AgeResult(years, months, days, totalDays, totalDays / 7,
            cal.Difference(KCalendar.Unit.Month, birth, reference),
            CalendarKit.LongWeekday(birth, cal), daysToNext, nextWeekday, turningAge);
    }

    /// <summary>The nth occurrence of a weekday in a month (negative counts the last one), or
    /// null when that particular combination is impossible.</summary>
    public static DateTime? NthWeekday(int n, int weekday, int month, int year, KCalendar calendar)
    {
        // An n of zero, a weekday outside 1..7 or a month outside 1..12 gives null before any date
        // is built.
        if (n == 0 || weekday is < 1 or > 7 || month is < 1 or > 12)
        {
            return null;
        }
        int daysInMonth = CalendarKit.DaysInMonth(month, year);
        List<DateTime> matches = new();
        // Collects every day of the month on that weekday, in order, so the index below can count
        // from either end.
        for (int day = 1; day <= daysInMonth; day++)
        {
            if (CalendarKit.MakeDate(day, month, year, calendar) is not DateTime d)
            {
                continue;
            }
            if (calendar.Weekday(d) == weekday)
            {
                matches.Add(d);
            }
        }
        // Positive n counts from the first match and negative n from the last. With five Fridays,
        // n = -1 and n = 5 both give index 4, while n = 5 in a month with four Fridays, or n = -5
        // there, falls outside and returns null.
        int index = n > 0 ? n - 1 : matches.Count + n;
        return index >= 0 && index < matches.Count ? matches[index] : null;
    }

    /// <summary>The next <paramref name="count"/> dates, strictly after
    /// <paramref name="date"/>, that fall on the given weekday (1 = Monday ... 7 = Sunday).</summary>
    public static List<DateTime> UpcomingWeekdays(int weekday, DateTime date, int count, KCalendar calendar)
    {
        List<DateTime> dates = new();
        // An invalid weekday, or a count of zero or less, returns an empty list.
        if (weekday is < 1 or > 7 || count <= 0)
        {
            return dates;
        }
        DateTime cursor = calendar.StartOfDay(date);
        // Starts on the day after the start of date's day, so date itself is never included. A
        // match comes at least once every 7 days, so count * 7 steps suffice with 14 to spare, and
        // the cap ends the loop with fewer dates if no day ever matches.
        for (int i = 0; dates.Count < count && i < (count * 7) + 14; i++)
        {
            cursor = calendar.AddDays(cursor, 1);
            if (calendar.Weekday(cursor) == weekday)
            {
                dates.Add(cursor);
            }
        }
        return dates;
    }

    /// <summary>A span between two instants, calendar-aware: years, months and days from the
    /// earlier, hours minutes and seconds from its time of day — reversed automatically.</summary>
    public sealed record InstantSpan(
        DateTime Start,
        DateTime End,
        DateOptions Options,
        long TotalSeconds,
        int Years,
        int Months,
        int Days,
        int Hours,
        int Minutes,
        int Seconds)
    {
        /// <summary>Whether the start was after the end.</summary>
        public bool Reversed => End < Start;

        /// <summary>The result panel rows.</summary>
        public IReadOnlyList<ResultRow> Rows
        {
            get
            {
                KCalendar cal = Options.Calendar;
                // Every figure is shown as a magnitude, and direction is reported only by the
                // Direction row.
                long magnitude = Math.Abs(TotalSeconds);
                List<string> tokens = new();
                // Years, months and days appear only when nonzero, while hours, minutes and
                // seconds are always shown, with minutes and seconds padded to two digits.
                if (Years != 0)
                {
                    tokens.Add($"{Math.Abs(Years)}y");
                }
                if (Months != 0)
                {
                    tokens.Add($"{Math.Abs(Months)}mo");
                }
                if (Days != 0)
                {
                    tokens.Add($"{Math.Abs(Days)}d");
                }
                tokens.Add($"{Math.Abs(Hours)}h {Math.Abs(Minutes):00}m {Math.Abs(Seconds):00}s");
                // The decimal totals divide the exact second count, giving hours to 4 places,
                // minutes to 2 and days and weeks to 6, all with plain rounding. A null quotient
                // from Num.Divide shows as zero.
                Dec exact = (Dec)magnitude;
                List<ResultRow> rows = new()
                {
                    new ResultRow("Duration", string.Join(" ", tokens), null, ResultRow.Weights.Headline, ResultRow.Tones.Neutral),
                    new ResultRow("Days, hours, minutes", DateMath.Dhms(magnitude), null, ResultRow.Weights.Headline, ResultRow.Tones.Neutral),
                    new ResultRow("From", CalendarKit.FullDateTime(Start, cal), null, ResultRow.Weights.Primary, ResultRow.Tones.Neutral),
                    new ResultRow("To", CalendarKit.FullDateTime(End, cal), null, ResultRow.Weights.Primary, ResultRow.Tones.Neutral),
                    new ResultRow("Total hours", Num.String(Num.Round(Num.Divide(exact, 3600) ?? Dec.Zero, 4, Dec.Rounding.Plain), 4, true), null, ResultRow.Weights.Primary, ResultRow.Tones.Neutral),
                    new ResultRow("Total minutes", Num.String(Num.Round(Num.Divide(exact, 60) ?? Dec.Zero, 2, Dec.Rounding.Plain), 2, true), null, ResultRow.Weights.Primary, ResultRow.Tones.Neutral),
                    new ResultRow("Total seconds", Num.Int(magnitude), null, ResultRow.Weights.Primary, ResultRow.Tones.Neutral),
                    new ResultRow("Total days", Num.String(Num.Round(Num.Divide(exact, 86400) ?? Dec.Zero, 6, Dec.Rounding.Plain), 6, true), null, ResultRow.Weights.Detail, ResultRow.Tones.Neutral),
                    new ResultRow("Total weeks", Num.String(Num.Round(Num.Divide(exact, 604800) ?? Dec.Zero, 6, Dec.Rounding.Plain), 6, true), null, ResultRow.Weights.Detail, ResultRow.Tones.Neutral),
                };
                if (Reversed)
                {
                    rows.Add(new ResultRow("Direction", "The end is before the start", null, ResultRow.Weights.Detail, ResultRow.Tones.Neutral));
                }
                return rows;
            }
        }
    }

    /// <summary>An instant-to-instant span in calendar units and clock units.</summary>
    public static InstantSpan Span(DateTime start, DateTime end, DateOptions options)
    {
        KCalendar cal = options.Calendar;
        // Components are measured from the earlier to the later instant whatever the input order,
        // while TotalSeconds keeps the sign of end minus start.
        DateTime later = start < end ? end : start;
        DateTime earlier = start < end ? start : end;
        // Uses the same years, months and days walk as Between, but on the instants themselves, so
        // the time of day is kept. 15 Jan 2024 08:00:00 to 20 Mar 2025 11:30:15 gives 1 year, 2
        // months and 5 days, leaving the cursor at 20 Mar 2025 08:00.
        int years = cal.Difference(KCalendar.Unit.Year, earlier, later);
        DateTime cursor = cal.AddYears(earlier, years);
        int months = cal.Difference(KCalendar.Unit.Month, cursor, later);
        cursor = cal.AddMonths(cursor, months);
        int days = cal.Difference(KCalendar.Unit.Day, cursor, later);
        cursor = cal.AddDays(cursor, days);
        // What remains after the days is rounded to whole seconds and split, so 12615 seconds
        // becomes 3 hours, 30 minutes and 15 seconds.
        long rest = (long)Math.Round((later - cursor).TotalSeconds);
        return new InstantSpan(start, end, options,
            (long)Math.Round((end - start).TotalSeconds), years, months, days,
            (int)(rest / 3600), (int)(rest % 3600 / 60), (int)(rest % 60));
    }
}
