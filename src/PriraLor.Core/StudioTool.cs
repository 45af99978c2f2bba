namespace PriraLor.Core;

/// <summary>The spans of time a year or a day falls in: decade, century, season.</summary>
public static class StudioTool
{
    /// <summary>The decade of a year: "2020s".</summary>
    public static string Decade(int year) => $"{year / 10 * 10}s";

    /// <summary>The century of a year, counted from year 1 (2000 ends the 20th): "21st".</summary>
    public static string Century(int year)
    {
        var c = (year + 99) / 100;
        return c + (c % 100 is 11 or 12 or 13 ? "th" : (c % 10) switch { 1 => "st", 2 => "nd", 3 => "rd", _ => "th" });
    }

    private static readonly string[] Seasons = ["winter", "spring", "summer", "autumn"];

    /// <summary>The meteorological season of a day (seasons start on 1 March, June, September, December) in both hemispheres.</summary>
    public static string Season(DateTime day)
    {
        var north = day.Month % 12 / 3;
        return $"Season: {Seasons[north]} in the north, {Seasons[(north + 2) % 4]} in the south";
    }
}
