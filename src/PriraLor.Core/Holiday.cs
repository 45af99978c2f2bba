using System;

namespace PriraLor.Core;

/// <summary>
/// One named day on the calendar.
/// <para>
/// <c>Key</c> names the local day in the form <see cref="CalendarKit.DayKey"/> makes for
/// a calendar. <c>Id</c> is the day and the name together, so two names on the same day
/// are told apart.
/// </para>
/// </summary>
public sealed record Holiday(string Key, string Name)
{
    /// A row for <c>date</c>, keyed the way <see cref="CalendarKit.DayKey"/> writes the
    /// day under <c>calendar</c>.
    /// <param name="date">The named day.</param>
    /// <param name="name">Its name.</param>
    /// <param name="calendar">Whose day the key reads.</param>
    public static Holiday On(DateTime date, string name, KCalendar calendar)
        => new(CalendarKit.DayKey(date, calendar), name);

    /// The row's day under <c>calendar</c>'s reading, or nothing when the key is not a
    /// day the calendar names.
    /// <param name="calendar">Whose day the key is read in.</param>
    public DateTime? Date(KCalendar calendar) => CalendarKit.DateFromDayKey(Key, calendar);

    /// The day key and the name together.
    public string Id => Key + "|" + Name;
}
