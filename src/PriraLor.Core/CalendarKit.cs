/*
 * Builds, checks and formats dates in a KCalendar's wall time: instants are turned into wall
 * fields through calendar.Wall before reading them, and wall components go back to instants
 * through calendar.Instant. DayKey and DateFromDayKey use the same yyyy-MM-dd form, and
 * DateFromDayKey checks its input through MakeDate. The name tables leave slot 0 empty so that a
 * weekday number from 1 to 7 and a month from 1 to 12 index them directly.
 */
using System;

namespace PriraLor.Core;

/// <summary>
/// Calendar arithmetic and formatting helpers over a KCalendar.
/// </summary>
public static class CalendarKit
{
    public static readonly string[] WeekdayShort = { "", "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
    public static readonly string[] WeekdayLong = { "", "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
    public static readonly string[] MonthLong = {
        "", "January", "February", "March", "April", "May", "June",
        "July", "August", "September", "October", "November", "December",
    };
    public static readonly string[] MonthShort = {
        "", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec",
    };

    /// <summary>Whole days between two instants (calendar-day difference).</summary>
    public static int DayCount(DateTime from, DateTime to, KCalendar calendar)
    {
        // Both ends are cut to the start of their day first, so 23:59 to 00:01 on the next day
        // counts as 1.
        return calendar.Difference(KCalendar.Unit.Day, calendar.StartOfDay(from), calendar.StartOfDay(to));
    }

    /// <summary>String key (yyyy-MM-dd) for a day in the calendar's wall time, for cache lookups.</summary>
    public static string DayKey(DateTime instant, KCalendar calendar)
    {
        var w = calendar.Wall(instant);
        // Zero padding makes string order match date order for years 1 to 9999.
        return $"{w.Year:0000}-{w.Month:00}-{w.Day:00}";
    }

    /// <summary>Build an instant from date components, or null if invalid.</summary>
    public static DateTime? MakeDate(int day, int month, int year, KCalendar calendar,
                                     int hour = 0, int minute = 0, int second = 0)
    {
        // Every range check runs before new DateTime, which would throw on out-of-range
        // components.
        if (month < 1 || month > 12 || day < 1 || year == 0) return null;
        if (hour < 0 || hour > 23 || minute < 0 || minute > 59 || second < 0 || second > 59) return null;
        int dim = DaysInMonth(month, year);
        if (day > dim) return null;
        if (year < 1 || year > 9999) return null;

        // The result is read back in wall time. If it lands on a different date, the noon instant
        // of the requested day is returned instead of null.
        var instant = calendar.Instant(new DateTime(year, month, day, hour, minute, second));
        var check = calendar.Wall(instant);
        if (check.Year != year || check.Month != month || check.Day != day)
        {
            return calendar.Instant(new DateTime(year, month, day, 12, 0, 0));
        }
        return instant;
    }

    public static bool IsLeapYear(int year)
    {
        // && binds tighter than ||, so 1900 gives false (divisible by 100, not by 400) and 2000
        // gives true.
        return year % 4 == 0 && year % 100 != 0 || year % 400 == 0;
    }

    public static int DaysInMonth(int month, int year)
    {
        // An invalid month gives 0, so a day check against it always fails.
        return month switch
        {
            1 or 3 or 5 or 7 or 8 or 10 or 12 => 31,
            4 or 6 or 9 or 11 => 30,
            2 => IsLeapYear(year) ? 29 : 28,
            _ => 0,
        };
    }

    public static int Weekday(DateTime instant, KCalendar calendar) => calendar.Weekday(instant);

    public static string ShortWeekday(DateTime instant, KCalendar calendar) => WeekdayShort[calendar.Weekday(instant)];

    public static string FullDate(DateTime instant, KCalendar calendar)
    {
        var w = calendar.Wall(instant);
        // DayOfWeek is 0 for Sunday, so +1 reaches "Sun" past the empty slot.
        return $"{WeekdayShort[(int)w.DayOfWeek + 1]}, {w.Day:00} {MonthShort[w.Month]} {w.Year:0000}";
    }

    public static string LongDate(DateTime instant, KCalendar calendar)
    {
        var w = calendar.Wall(instant);
        return $"{WeekdayLong[(int)w.DayOfWeek + 1]}, {w.Day} {MonthLong[w.Month]} {w.Year}";
    }

    public static string Clock(DateTime instant, KCalendar calendar, bool seconds = true)
    {
        var w = calendar.Wall(instant);
        return seconds ? $"{w.Hour:00}:{w.Minute:00}:{w.Second:00}" : $"{w.Hour:00}:{w.Minute:00}";
    }

    public static string Clock12(DateTime instant, KCalendar calendar, bool seconds = true)
    {
        var w = calendar.Wall(instant);
        // Hour 0 shows as 12 AM, 12 as 12 PM and 13 as 1 PM.
        int h = w.Hour % 12 == 0 ? 12 : w.Hour % 12;
        string mer = w.Hour < 12 ? "AM" : "PM";
        return seconds ? $"{h}:{w.Minute:00}:{w.Second:00} {mer}" : $"{h}:{w.Minute:00} {mer}";
    }

    /// <summary>Instant at the start of the day named by a yyyy-MM-dd day key.</summary>
    public static DateTime? DateFromDayKey(string key, KCalendar calendar)
    {
        // A key with a leading minus sign splits into more than three parts and is rejected.
        var parts = key.Split('-');
        if (parts.Length != 3 || !int.TryParse(parts[0], out int year)
            || !int.TryParse(parts[1], out int month) || !int.TryParse(parts[2], out int day))
        {
            return null;
        }
        // Built at noon so MakeDate's wall check has room, then cut back to the start of the day.
        var anchor = MakeDate(day, month, year, calendar, 12);
        return anchor is DateTime a ? calendar.StartOfDay(a) : null;
    }

    public static string LongWeekday(DateTime instant, KCalendar calendar) =>
        WeekdayLong[calendar.Weekday(instant)];

    public static string FullDateTime(DateTime instant, KCalendar calendar) =>
        FullDate(instant, calendar) + " · " + Clock(instant, calendar);

    /// <summary>Monday-based week of the month; a first week with four or more days counts as week 1.</summary>
    public static int WeekOfMonth(DateTime instant, KCalendar calendar)
    {
        var w = calendar.Wall(instant);
        // Uses plain Gregorian weekdays for the 1st of the wall month.
        int firstWeekday = (int)new DateTime(w.Year, w.Month, 1).DayOfWeek; // 0=Sun
        int offset = (firstWeekday + 6) % 7; // 0=Mon ... 6=Sun
        // A month starting Thursday has offset 3 and 7-3=4, so day 1 is week 1 and Monday the 5th
        // gives 1+(4+3)/7=2. A month starting Friday has base 0, so its days before Monday are
        // week 0.
        return (7 - offset >= 4 ? 1 : 0) + (w.Day - 1 + offset) / 7;
    }

    public static int DayOfYear(DateTime instant, KCalendar calendar) => calendar.Wall(instant).DayOfYear;
}
