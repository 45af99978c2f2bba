namespace PriraLor.Core;

/// <summary>
/// Currency exchange rates from public web sources, tried in order.
/// </summary>
public sealed partial class RateService(string folder)
{
    private readonly string _folder = folder;
    private readonly Dictionary<string, RateTable> _memory = new(StringComparer.Ordinal);

    /// <summary>
    /// One client for every request. A timeout surfaces as TaskCanceledException, which the fetch
    /// loop counts as an unreachable source.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(12) };

    public static string? Normalise(string code)
    {
        string c = code.Trim().ToUpperInvariant();
        // Two to eight ASCII letters after trimming and upper-casing: " usd " becomes "USD", while
        // "US1" and "E" give null.
        return c.Length is >= 2 and <= 8 && c.All(ch => ch is >= 'A' and <= 'Z') ? c : null;
    }

    /// <summary>
    /// The most recent saved rates for <paramref name="base"/>, fetching only
    /// when the saved set is stale or a refresh is forced.
    /// </summary>
    /// <remarks>
    /// <c>error</c> is set whenever the returned table could not be obtained
    /// this time, even if a saved one was returned: callers must not assume a
    /// non-null table means the refresh worked.
    /// </remarks>
    public async Task<(RateTable? Table, string? Error)> Current(string @base,
        bool forceRefresh = false, CancellationToken cancel = default)
    {
        RateTable? saved = Cached(@base);
        // Cached may return another base's table that merely holds a rate for this code. That only
        // serves as a fallback, so a fetch is still tried.
        if (saved is { IsStale: false } && saved.Base == Normalise(@base) && !forceRefresh)
            return (saved, null);
        var (fetched, why) = await Fetch(@base, cancel).ConfigureAwait(false);
        // On failure the saved table, which may be stale or for another base, is returned together
        // with the reason.
        return fetched is not null ? (fetched, null) : (saved, why);
    }

    /// <summary>
    /// One pass over the sources in order; <c>null</c> when every one of them
    /// fell through, together with the reasons of all of them.
    /// </summary>
    /// <remarks>
    /// A source declines on an HTTP failure, an unreadable body, or a table
    /// that is not for the requested base; the pass then moves on to the
    /// next source.
    /// </remarks>
    private async Task<(RateTable? table, string? error)> Fetch(string @base, CancellationToken cancel)
    {
        // An unusable code fails before any request is sent.
        string? code = Normalise(@base);
        if (code is null)
            return (null, $"‘{@base}’ is not a currency code PriraLor can look up.");

        (string Url, string Source, Func<string, RateTable?> Parse)[] sources =
        [
            (ServiceAddress.Of("https://open.er-api.com/v6/latest/" + code),
                RateParser.OpenErApiSource, RateParser.ParseOpenErApi),
            (ServiceAddress.Of($"https://latest.currency-api.pages.dev/v1/currencies/{code.ToLowerInvariant()}.json"),
                RateParser.CurrencyApiSource, body => RateParser.ParseCurrencyApi(body, code)),
        ];

        // Reasons are collected in source order, one per source tried.
        List<string> failures = [];
        foreach (var (url, label, parse) in sources)
        {
            // The filter rethrows when the caller cancelled. A timeout while not cancelled is
            // reported as an unreachable source. Any other exception leaves the pass.
            try
            {
                using HttpRequestMessage request = new(HttpMethod.Get, url);
                request.Headers.Accept.ParseAdd("application/json");
                using HttpResponseMessage response =
                    await Http.SendAsync(request, cancel).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    failures.Add($"{label} answered with HTTP {(int)response.StatusCode}.");
                    continue;
                }
                string body = await response.Content.ReadAsStringAsync(cancel)
                                            .ConfigureAwait(false);
                RateTable? table = parse(body);
                // A reply for another base or with no rates declines, so a returned table's base
                // always equals code.
                if (table is not null && table.Base == code && table.Rates.Count > 0)
                {
                    Remember(table);
                    return (table, null);
                }
                failures.Add(label + " sent a reply PriraLor could not read.");
            }
            catch (Exception ex) when (ex is HttpRequestException or
                TaskCanceledException or IOException && !cancel.IsCancellationRequested)
            {
                failures.Add(label + " could not be reached.");
            }
        }
        // Only when no source could be reached at all is it a lost connection.
        return (null, failures.All(f => f.EndsWith("could not be reached.",
                    StringComparison.Ordinal))
                ? "No connection: showing the last rates PriraLor saved, if any."
                : string.Join(" ", failures));
    }

    /// <summary>
    /// A saved rate table, with the rates kept as strings.
    /// </summary>
    private sealed class Saved
    {
        public string Base { get; set; } = "";
        public DateTime FetchedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public Dictionary<string, string> Rates { get; set; } = [];
        public string Source { get; set; } = "";
    }
}
