using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace PriraLor.Core;

/// <summary>
/// A cached table of currency rates, expressed as units per 1 base.
/// </summary>
public sealed record RateTable(
    string Base,
    IReadOnlyDictionary<string, Dec> Rates,
    DateTime FetchedAt,
    DateTime? UpdatedAt,
    string Source)
{
    /// <summary>Source unit per 1 base, or null for a code not in the table.</summary>
    public Dec? Rate(string code)
    {
        // Exact key first, then upper-cased, so "usd" finds the "USD" key the parsers store.
        return Rates.TryGetValue(code, out var r) ? r
            : Rates.TryGetValue(code.ToUpperInvariant(), out var r2) ? r2
            : null;
    }

    /// <summary>Convert an amount via the cached table.</summary>
    public Dec? Convert(Dec amount, string from, string to)
    {
        // Both codes must be in the table.
        if (Rate(from) is not Dec f || Rate(to) is not Dec t) return null;
        // Goes through the base: with EUR at 0.9 and USD at 1, 9 EUR is 9 / 0.9 = 10 base units,
        // times 1 = 10 USD. The result is null when the division yields no value.
        return Num.Divide(amount, f) is Dec per ? per * t : null;
    }

    /// <summary>
    /// Measured from when the table was fetched, not from the source's publication time.
    /// </summary>
    public bool IsStale => DateTime.UtcNow - FetchedAt > TimeSpan.FromHours(24);

    public string AgeDescription
    {
        get
        {
            // A fetch time in the future gives a negative age, which reads "just now".
            var age = DateTime.UtcNow - FetchedAt;
            var seconds = age.TotalSeconds;
            if (seconds < 60) return "just now";
            // Each step truncates: 119 seconds is "1 minute ago" and 90 minutes is "1 hour ago".
            int minutes = (int)(seconds / 60);
            if (minutes < 60) return $"{minutes} minute{(minutes == 1 ? "" : "s")} ago";
            int hours = minutes / 60;
            if (hours < 24) return $"{hours} hour{(hours == 1 ? "" : "s")} ago";
            int days = hours / 24;
            return $"{days} day{(days == 1 ? "" : "s")} ago";
        }
    }
}

/// <summary>
/// Decodes a rates response into a RateTable. Pure shape conversion: no I/O, no
/// caching — safe to call from any thread. Rates are decoded directly into Dec.
/// </summary>
public static class RateParser
{
    public const string OpenErApiSource = "open.er-api.com";
    public const string CurrencyApiSource = "currency-api";

    /// <summary>
    /// Decode an open.er-api.com response. Returns null on any malformed or
    /// unsuccessful payload.
    /// </summary>
    public static RateTable? ParseOpenErApi(string json)
    {
        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object) return null;

            // Only a reply whose result is the string "success" is used.
            if (!root.TryGetProperty("result", out var resultTok)
                || resultTok.ValueKind != JsonValueKind.String || resultTok.GetString() != "success")
            {
                return null;
            }

            if (!root.TryGetProperty("base_code", out var baseTok)
                || baseTok.ValueKind != JsonValueKind.String || string.IsNullOrEmpty(baseTok.GetString()))
            {
                return null;
            }
            string bcode = baseTok.GetString()!;

            if (!root.TryGetProperty("rates", out var ratesTok)
                || ratesTok.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            var rates = Decimals(ratesTok);
            // A reply with no usable positive rate is treated as unreadable.
            if (rates.Count == 0) return null;
            bcode = bcode.ToUpperInvariant();
            // Gives the base a rate of 1 when the reply leaves it out, so Rate(base) always
            // answers. TryAdd keeps the reply's own figure if it has one.
            rates.TryAdd(bcode, Dec.One);

            // Stays null when the timestamp is missing, not a number, not positive, or out of
            // range.
            DateTime? updated = null;
            // AddSeconds rounds to the millisecond: a second short of DateTime.MaxValue leaves room for it.
            if (root.TryGetProperty("time_last_update_unix", out var updatedTok)
                && updatedTok.TryGetDouble(out var unix) && unix > 0 && double.IsFinite(unix)
                && unix < (DateTime.MaxValue - DateTime.UnixEpoch).TotalSeconds - 1)
            {
                updated = DateTime.UnixEpoch.AddSeconds(unix);
            }

            // FetchedAt is the moment of decoding, which staleness is measured from.
            return new RateTable(bcode, rates, DateTime.UtcNow, updated, OpenErApiSource);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Decode a currency-api response. The payload holds the rates per 1 base under
    /// the lower-cased base code, with a publication date.
    /// </summary>
    public static RateTable? ParseCurrencyApi(string json, string @base)
    {
        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            string code = @base.ToUpperInvariant();
            // An empty base is rejected before it is used as a property name.
            if (code.Length == 0) return null;

            // The rates sit under the lower-cased code, for example "usd".
            if (root.ValueKind != JsonValueKind.Object
                || !root.TryGetProperty(code.ToLowerInvariant(), out var ratesTok)
                || ratesTok.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            var rates = Decimals(ratesTok);
            if (rates.Count == 0) return null;
            rates.TryAdd(code, Dec.One);

            DateTime? updated = null;
            if (root.TryGetProperty("date", out var dateTok) && dateTok.ValueKind == JsonValueKind.String
                && dateTok.GetString() is string day)
            {
                // Publication day: start of that day in UTC.
                updated = CalendarKit.DateFromDayKey(day, KCalendar.For("UTC"));
            }

            return new RateTable(code, rates, DateTime.UtcNow, updated, CurrencyApiSource);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>Decode positive JSON numbers as exact decimals: text first, falling back to a double conversion.</summary>
    private static Dictionary<string, Dec> Decimals(JsonElement raw)
    {
        var map = new Dictionary<string, Dec>(StringComparer.Ordinal);
        foreach (var property in raw.EnumerateObject())
        {
            // Strings, nulls and nested values are skipped.
            if (property.Value.ValueKind != JsonValueKind.Number) continue;
            Dec dec;
            // The raw text keeps every digit the source sent. The double fallback is used only
            // when the text does not give a positive Dec. Zero and negative rates are dropped
            // either way, so a table never holds a zero divisor.
            if (Dec.FromString(property.Value.GetRawText()) is Dec d && d > Dec.Zero)
            {
                dec = d;
            }
            else if (property.Value.TryGetDouble(out var dbl) && dbl > 0)
            {
                if (Num.FromDouble(dbl) is not Dec f) continue;
                dec = f;
            }
            else continue;
            // Keys are upper-cased, so a later key differing only in case replaces an earlier one.
            map[property.Name.ToUpperInvariant()] = dec;
        }
        return map;
    }
}
