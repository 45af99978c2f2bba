using System;

namespace PriraLor.Core;

/// <summary>
/// A time of day on its own, with no claim about which day it falls on and none about
/// which zone it is in.
/// </summary>
/// <param name="Hour">Zero to twenty-three.</param>
/// <param name="Minute">Zero to fifty-nine.</param>
/// <param name="Second">Zero to fifty-nine.</param>
public readonly record struct TimeOfDay(int Hour, int Minute, int Second = 0) : IComparable<TimeOfDay>
{
    /// Whether every part is in the range a clock reads out.
    public bool IsValid => Hour is >= 0 and <= 23 && Minute is >= 0 and <= 59 && Second is >= 0 and <= 59;

    /// The reading as seconds past midnight — its ordering.
    public int SecondsSinceMidnight => (Hour * 60 + Minute) * 60 + Second;

    /// Compares two readings on their place across a day, zone aside.
    public int CompareTo(TimeOfDay other) => SecondsSinceMidnight.CompareTo(other.SecondsSinceMidnight);

    /// Twenty-four-hour reading with hours, minutes and seconds.
    public string Display24 => $"{Hour:00}:{Minute:00}:{Second:00}";

    /// Twelve-hour reading: the hour shown is the one a clock at that place shows — never
    /// zero, with midnight reading as twelve — followed by the half the day it falls in.
    public string Display12 =>
        $"{(Hour % 12 == 0 ? 12 : Hour % 12)}:{Minute:00}:{Second:00} {(Hour < 12 ? "AM" : "PM")}";

    /// <summary>
    /// A time of day from the twelve-hour reading a clock shows, or nothing when the parts
    /// are not ones a clock could show.
    /// </summary>
    /// <param name="hour12">The hour as a clock shows it — one to twelve.</param>
    /// <param name="minute">Zero to fifty-nine.</param>
    /// <param name="second">Zero to fifty-nine.</param>
    /// <param name="pm">Whether the reading falls in the afternoon half of the day.</param>
    public static TimeOfDay? From12(int hour12, int minute, int second, bool pm)
        => hour12 is >= 1 and <= 12 && minute is >= 0 and <= 59 && second is >= 0 and <= 59
            ? new TimeOfDay(hour12 % 12 + (pm ? 12 : 0), minute, second)
            : null;
}
