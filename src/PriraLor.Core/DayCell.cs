namespace PriraLor.Core;

/// <summary>A single day cell in the month grid.</summary>
/// <param name="Key">Culture-invariant date key (yyyy-MM-dd).</param>
/// <param name="Date">The underlying calendar date.</param>
/// <param name="DayNumber">The day-of-month digit shown in the cell.</param>
/// <param name="MonthNumber">The month this cell's number belongs to.</param>
/// <param name="InPeriod">True if the date falls inside the selected window.</param>
/// <param name="IsToday">True if this is today (local date).</param>
/// <param name="IsWeekend">True if this is a Saturday or Sunday.</param>
/// <param name="HolidayName">Holiday name if the date falls on a public holiday; null otherwise.</param>
public sealed record DayCell(
    string Key,
    DateTime Date,
    int DayNumber,
    int MonthNumber,
    bool InPeriod,
    bool IsToday,
    bool IsWeekend,
    string? HolidayName = null)
{
    /// True if this day counts as a normal working day (not weekend, not holiday).
    public bool IsWorkday => !IsWeekend && HolidayName is null;
}
