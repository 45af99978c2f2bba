using System;
using System.Collections.Generic;

namespace PriraLor.Core;

/// <summary>
/// Time-of-day arithmetic, and the conversion of one instant between the zones of two
/// calendars. Every result is a value object rendered through <see cref="ResultRow"/>.
/// </summary>
public static class TimeMath
{
    /// <summary>
    /// The span between two times of day on one clock, with the break taken off it and
    /// the pay and overtime it comes to when a rate or a standard day is known.
    /// </summary>
    public sealed record ClockDuration
    (
        TimeOfDay Start,         // Where the span was taken from.
        TimeOfDay End,           // Where it finishes — earlier than the start when it crosses midnight.
        bool CrossesMidnight,    // Whether the end is on the next day rather than the same one.
        int BreakSeconds,        // Time away the duration is taken without, never negative.
        int GrossSeconds,        // The span on the clock before the break is deducted.
        int NetSeconds,          // The span worked, once the break is deducted.
        Dec? HourlyRate,         // What an hour is paid at, when known — the pay is withheld without a rate, never assumed.
        int? StandardDaySeconds) // What a day is worked at, which the overtime is measured against.
    {
        /// The span worked, as a decimal number of hours rather than hours and minutes.
        public Dec DecimalHours => Num.Round(Num.Divide(NetSeconds, 3600) ?? Dec.Zero, 4);

        /// The span worked as a whole count of minutes.
        public Dec TotalMinutes => Num.Round(Num.Divide(NetSeconds, 60) ?? Dec.Zero, 4);

        /// Pay for the span at <see cref="HourlyRate"/>, to two places; absent when no
        /// rate is given.
        public Dec? Pay => HourlyRate is { } rate ? Num.Round(DecimalHours * rate, 2) : null;

        /// <summary>
        /// The span in excess of the standard day — <c>null</c> when no standard day is
        /// known. A span short of a full day comes out negative.
        /// </summary>
        public int? OvertimeSeconds => StandardDaySeconds is { } standard ? NetSeconds - standard : null;

        /// <summary>The full statement of how the duration was reached.</summary>
        public IReadOnlyList<ResultRow> Rows
        {
            get
            {
                // Duration and decimal hours always lead. The optional rows follow in a fixed
                // order.
                var rows = new List<ResultRow>
                {
                    new("Duration", DateMath.Hms(NetSeconds), null,
                        weight: ResultRow.Weights.Headline),
                    new("Decimal hours", Num.String(DecimalHours, 4), null,
                        weight: ResultRow.Weights.Headline),
                    new("Total minutes", Num.String(TotalMinutes, 2), null,
                        weight: ResultRow.Weights.Primary),
                    new("Total seconds", Num.Int(NetSeconds), null,
                        weight: ResultRow.Weights.Primary),
                    new("From → To", $"{Start.Display12}  →  {End.Display12}",
                        $"{Start.Display24} → {End.Display24}",
                        weight: ResultRow.Weights.Primary),
                };

                if (CrossesMidnight)
                    rows.Add(new ResultRow("Crosses midnight", "Yes",
                        "the end time falls on the next day",
                        weight: ResultRow.Weights.Detail));

                // Gross and break rows appear only when a break was actually taken.
                if (BreakSeconds > 0)
                {
                    rows.Add(new ResultRow("Gross before break", DateMath.Hms(GrossSeconds),
                        weight: ResultRow.Weights.Detail));
                    rows.Add(new ResultRow("Break deducted", DateMath.Hms(BreakSeconds),
                        weight: ResultRow.Weights.Detail));
                }

                // OvertimeSeconds is non-null exactly when StandardDaySeconds is. A shortfall is
                // shown as its absolute value with a negative tone: 7.5 h worked against an 8 h
                // day is short by 30 minutes.
                if (OvertimeSeconds is { } overtime && StandardDaySeconds is { } standard)
                    rows.Add(new ResultRow(
                        overtime >= 0 ? "Overtime" : "Short of the day",
                        DateMath.Hms(Math.Abs(overtime)),
                        summary: $"against a {DateMath.Hms(standard)} standard day",
                        weight: ResultRow.Weights.Headline,
                        tone: overtime >= 0 ? ResultRow.Tones.Positive : ResultRow.Tones.Negative));

                // Pay is non-null exactly when HourlyRate is.
                if (Pay is { } pay && HourlyRate is { } rate)
                    rows.Add(new ResultRow("Pay", Num.Money(pay), $"at {Num.Money(rate)} per hour",
                        weight: ResultRow.Weights.Headline));

                return rows;
            }
        }
    }

    /// <summary>
    /// The span between two times of day on one clock, <paramref name="end"/> counted
    /// forward from <paramref name="start"/> and carried past midnight when it finishes
    /// earlier — so a shift beginning in the evening and ending in the morning reads as
    /// the short span the user took.
    /// </summary>
    /// <param name="start">Where the span begins.</param>
    /// <param name="end">Where it finishes.</param>
    /// <param name="breakMinutes">
    /// Time away deducted from the span. Zero by default; a negative figure counts as zero.
    /// </param>
    /// <param name="hourlyRate">What an hour is paid at, when known — see <see cref="ClockDuration.Pay"/>.</param>
    /// <param name="standardDayHours">
    /// What a day is worked at, in hours — see <see cref="ClockDuration.OvertimeSeconds"/>.
    /// Converted to seconds, beside the span it is taken off.
    /// </param>
    public static ClockDuration Duration(TimeOfDay start, TimeOfDay end, int breakMinutes = 0,
        Dec? hourlyRate = null, Dec? standardDayHours = null)
    {
        // From 22:00 to 06:00 is 21600 − 79200 = −57600, plus 86400 = 28800 seconds (8 hours).
        // Equal start and end give zero, not a full day.
        var gross = end.SecondsSinceMidnight - start.SecondsSinceMidnight;
        var crosses = false;
        if (gross < 0)
        {
            gross += 86400;
            crosses = true;
        }

        // A negative break counts as no break.
        var brkSec = Math.Max(0, breakMinutes) * 60;
        // Standard hours are rounded to whole seconds, halves away from zero: 7.5 h becomes 27000.
        return new ClockDuration(start, end, crosses, brkSec, gross, gross - brkSec, hourlyRate,
            standardDayHours is { } std ? (int)Math.Round(Num.Double(std) * 3600, MidpointRounding.AwayFromZero) : null);
    }

    /// <summary>
    /// An instant's date and time in <paramref name="target"/> beside the same reading in
    /// <paramref name="source"/>: the offset between the two zones, and whether the
    /// calendar day falls backward, stays, or moves forward.
    /// </summary>
    public sealed record ZoneConversion
    (
        System.DateTime Instant,         // The instant both readings are taken of.
        string SourceZone,               // The zone the reading is converted from.
        string TargetZone,               // The zone the reading is converted to.
        string SourceText,               // The reading in the zone it is converted from.
        string TargetText,               // The reading in the zone it is converted to.
        int OffsetSeconds,               // Seconds the target zone's clock reads relative to the source's.
        int DayShift)                    // -1 back a day, 0 same day, +1 forward a day.
    {
        /// <summary>The conversion's full statement.</summary>
        public IReadOnlyList<ResultRow> Rows
        {
            get
            {
                // The target reading leads as the headline; the source reading and the offset
                // follow.
                var rows = new List<ResultRow>
                {
                    new($"In {TargetZone}", TargetText, weight: ResultRow.Weights.Headline),
                    new($"In {SourceZone}", SourceText),
                    new("Difference", SignedOffset(OffsetSeconds),
                        $"{TargetZone} relative to {SourceZone}"),
                };

                // The day row is shown only when the two calendars put the instant on different
                // days.
                if (DayShift != 0)
                    rows.Add(new ResultRow("Calendar day",
                        DayShift > 0 ? "Next day" : "Previous day"));

                return rows;
            }
        }
    }

    /// <summary>
    /// One instant read in the zones of two calendars, with the day each calendar puts it
    /// on compared by day key.
    /// </summary>
    public static ZoneConversion Convert(DateTime instant, KCalendar source, KCalendar target)
    {
        // Each zone's offset is taken at this instant, so daylight saving in force then is
        // counted. Target +02:00 against source −05:00 gives 25200.
        var offset = (int)(target.Zone.GetUtcOffset(instant) - source.Zone.GetUtcOffset(instant)).TotalSeconds;
        var sourceDay = CalendarKit.DayKey(instant, source);
        var targetDay = CalendarKit.DayKey(instant, target);
        // Only the direction is kept: day keys that differ give ±1, whatever the gap between them.
        var shift = targetDay == sourceDay ? 0 : string.CompareOrdinal(targetDay, sourceDay) > 0 ? 1 : -1;
        return new ZoneConversion(instant, source.ZoneId, target.ZoneId,
            CalendarKit.FullDateTime(instant, source), CalendarKit.FullDateTime(instant, target),
            offset, shift);
    }

    /// <summary>
    /// An offset formatted as signed hours and minutes — <c>+02:00</c>, <c>−05:00</c>.
    /// The minus sign is the real one.
    /// </summary>
    public static string SignedOffset(int seconds)
    {
        // −19800 formats as "−05:30". Leftover seconds are dropped, so 90 gives "+00:01".
        var s = Math.Abs(seconds);
        // Zero takes the plus sign. The minus is U+2212, not a hyphen.
        return $"{(seconds < 0 ? "−" : "+")}{s / 3600:00}:{s % 3600 / 60:00}";
    }
}
