// Stands in for System.Globalization.ISOWeek (.NET Core 3.0+), missing from net48:
// the ISO-8601 week of the year (weeks start Monday; week 1 holds the year's first Thursday) and its year.
namespace System.Globalization;

internal static class ISOWeek
{
    public static int GetWeekOfYear(DateTime date)
    {
        int week = WeekNumber(date);
        if (week < 1) return WeeksInYear(date.Year - 1);
        return week > WeeksInYear(date.Year) ? 1 : week;
    }

    public static int GetYear(DateTime date)
    {
        int week = WeekNumber(date);
        if (week < 1) return date.Year - 1;
        return week > WeeksInYear(date.Year) ? date.Year + 1 : date.Year;
    }

    // The week counted from the Monday on or before 1 January; 0 belongs to the year before, 53 may belong to the next.
    private static int WeekNumber(DateTime date) => (date.DayOfYear - ((int)date.DayOfWeek + 6) % 7 + 9) / 7;

    // A year has 53 weeks when it starts on a Thursday, or on a Wednesday in a leap year.
    private static int WeeksInYear(int year)
    {
        static int P(int y) => (y + y / 4 - y / 100 + y / 400) % 7;
        return P(year) == 4 || P(year - 1) == 3 ? 53 : 52;
    }
}
