namespace PriraLor.Core;

/// <summary>A row of seven day cells with its ISO week number.</summary>
/// <param name="IsoWeek">ISO 8601 week number for the row's Monday.</param>
/// <param name="Days">Seven day cells, Monday through Sunday.</param>
public sealed record WeekRow(int IsoWeek, IReadOnlyList<DayCell> Days);
