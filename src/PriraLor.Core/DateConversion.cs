using System.Collections.Concurrent;
using System.Globalization;

namespace PriraLor.Core;

/// <summary>
/// Bidirectional date contexts. Instants cross in at UTC (a date event fires
/// at a single moment); each conversion routes through that instant and
/// formats in the target context.
/// </summary>
public sealed class KCalendar
{
    public const int FirstWeekday = 2; // Monday-first week

    public enum Unit
    {
        Year,
        Month,
        Day
    }

    private KCalendar(TimeZoneInfo zone)
    {
        Zone = zone;
        ZoneId = DisplayIdOf(zone);
    }

    public TimeZoneInfo Zone { get; }

    /// <summary>Display identifier: the IANA id for the zone (a Windows-named
    /// zone maps to its IANA id when one exists).</summary>
    public string ZoneId { get; }

    private static readonly ConcurrentDictionary<string, KCalendar> Cache =
        new ConcurrentDictionary<string, KCalendar>(StringComparer.Ordinal);

    public static KCalendar For(string timeZoneId)
    {
        // Any id other than "UTC" is looked up as a system zone. An unknown id throws, and nothing
        // is cached.
        return Cache.GetOrAdd(timeZoneId, static id => new KCalendar(
            id == "UTC" ? TimeZoneInfo.Utc : TimeZoneInfo.FindSystemTimeZoneById(id)));
    }

    public static KCalendar For(TimeZoneInfo zone)
    {
        // The prefix keeps these entries apart from the string-id entries. Zones with the same Id
        // share the first cached instance.
        return Cache.GetOrAdd("\u0001" + zone.Id, _ => new KCalendar(zone));
    }

    public static KCalendar Local => For(TimeZoneInfo.Local);

    private static string DisplayIdOf(TimeZoneInfo zone)
    {
        if (zone.HasIanaId)
        {
            return zone.Id;
        }
        return TimeZoneInfo.TryConvertWindowsIdToIanaId(zone.Id, out string? iana) && !string.IsNullOrEmpty(iana)
            ? iana
            : zone.Id;
    }

    /// <summary>Wall-clock representation in the context (Kind = Unspecified).</summary>
    public DateTime Wall(DateTime instant)
    {
        // Input is treated as UTC whatever its Kind.
        return DateTime.SpecifyKind(
            TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(instant, DateTimeKind.Utc), Zone),
            DateTimeKind.Unspecified);
    }

    /// <summary>
    /// The instant whose wall-clock in this context is the given wall time.
    /// Spring-forward gaps take the post-gap instant (never maps to an
    /// invalid time); fall-back folds take the earlier of the two.
    /// </summary>
    public DateTime Instant(DateTime wall)
    {
        wall = DateTime.SpecifyKind(wall, DateTimeKind.Unspecified);
        TimeSpan offset;
        if (Zone.IsInvalidTime(wall))
        {
            // In a spring-forward gap the offset is taken from 12 hours earlier, which is the
            // pre-gap offset. With a +1 to +2 gap at 02:00, 02:30 becomes 01:30 UTC, which is
            // 03:30 on the wall clock.
            DateTime u = SafeAdd(wall, TimeSpan.FromHours(-12)) - Zone.BaseUtcOffset;
            offset = Zone.GetUtcOffset(DateTime.SpecifyKind(u, DateTimeKind.Utc));
        }
        else if (Zone.IsAmbiguousTime(wall))
        {
            // In a fall-back fold the larger offset gives the earlier instant: 02:30 with +2/+1
            // becomes 00:30 UTC, not 01:30.
            offset = Zone.GetAmbiguousTimeOffsets(wall).Max();
        }
        else
        {
            offset = Zone.GetUtcOffset(wall);
        }
        return DateTime.SpecifyKind(SafeAdd(wall, -offset), DateTimeKind.Utc);
    }

    /// <summary>
    /// Clamps to the DateTime range instead of throwing near MinValue or MaxValue.
    /// </summary>
    private static DateTime SafeAdd(DateTime t, TimeSpan d)
    {
        long ticks = t.Ticks + d.Ticks;
        if (ticks < DateTime.MinValue.Ticks) ticks = DateTime.MinValue.Ticks;
        if (ticks > DateTime.MaxValue.Ticks) ticks = DateTime.MaxValue.Ticks;
        return new DateTime(ticks, t.Kind);
    }

    /// <summary>Wall-clock midnight of the instant's day, as an instant.</summary>
    public DateTime StartOfDay(DateTime instant) => Instant(Wall(instant).Date);

    /// <summary>Calendar shift: same wall time N days later/earlier, DST-neutral.</summary>
    public DateTime AddDays(DateTime instant, int days) => Shift(instant, w => w.AddDays(days));
    public DateTime AddMonths(DateTime instant, int months) => Shift(instant, w => w.AddMonths(months));
    public DateTime AddYears(DateTime instant, int years) => Shift(instant, w => w.AddYears(years));

    private DateTime Shift(DateTime instant, Func<DateTime, DateTime> move)
    {
        try
        {
            return Instant(move(Wall(instant)));
        }
        catch (ArgumentOutOfRangeException)
        {
            // A shift that leaves the DateTime range returns the input unchanged.
            return instant;
        }
    }

    public int Year(DateTime instant) => Wall(instant).Year;
    public int Month(DateTime instant) => Wall(instant).Month;
    public int Day(DateTime instant) => Wall(instant).Day;
    /// <summary>1..7 = Sun..Sat.</summary>
    public int Weekday(DateTime instant) => (int)Wall(instant).DayOfWeek + 1;
    public int IsoWeek(DateTime instant) => ISOWeek.GetWeekOfYear(Wall(instant));

    /// <summary>
    /// Elapsed count: whole years/months/days between two instants, measured
    /// on the context's wall clock.
    ///
    /// The walk starts from the wall-clock estimate (clamped to the direction
    /// of travel) and moves to the last anniversary not past "to", anchored
    /// to the start instant.
    /// </summary>
    public int Difference(Unit unit, DateTime from, DateTime to)
    {
        if (from == to) return 0;
        DateTime f = Wall(from), t = Wall(to);
        int n = unit == Unit.Year ? t.Year - f.Year
            : unit == Unit.Month ? (t.Year - f.Year) * 12 + (t.Month - f.Month)
            : (int)(t.Date - f.Date).TotalDays;
        // Each candidate is re-added from the start instant, so month ends do not drift. From
        // 10:00 one day to 09:00 the next, the estimate 1 drops to 0 days.
        if (to > from)
        {
            if (n < 0) n = 0;
            while (n > 0 && Add(n) > to) n--;
            while (Add(n + 1) <= to) n++;
        }
        else
        {
            // Mirror of the forward walk; the result is zero or negative.
            if (n > 0) n = 0;
            while (n < 0 && Add(n) < to) n++;
            while (Add(n - 1) >= to) n--;
        }
        return n;

        DateTime Add(int k) => unit == Unit.Year ? AddYears(from, k) : unit == Unit.Month ? AddMonths(from, k) : AddDays(from, k);
    }
}
