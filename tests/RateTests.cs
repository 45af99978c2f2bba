/*
 * Tests reading exchange-rate replies into rate tables and keeping those tables through
 * RateService in a folder. A table holds rates against its base, and conversion goes through the
 * base. Tests that write to disk use a fresh temporary folder and delete it in finally.
 */
using PriraLor.Core;
using static PriraLor.Tests.Given;

namespace PriraLor.Tests;

public class RateTests
{
    /// <summary>
    /// The reply has a lower-case base, a rate given as a string and a negative rate, alongside
    /// rates that load normally.
    /// </summary>
    private const string OpenErApi = """
        {"result":"success","base_code":"usd","time_last_update_unix":1704067200,
         "rates":{"EUR":0.9,"GBP":0.8,"BTC":1.5e-5,"JPY":"148","BAD":-1}}
        """;

    [Fact]
    public void AnOpenErApiReplyBecomesATableThatConverts()
    {
        var table = RateParser.ParseOpenErApi(OpenErApi)!;

        Assert.Equal("USD", table.Base);
        // JPY, given as a string, and BAD, which is negative, are left out; the base is added in
        // upper case at its own rate.
        Assert.Equal(new[] { "BTC", "EUR", "GBP", "USD" }, table.Rates.Keys.OrderBy(k => k, StringComparer.Ordinal));
        Assert.Equal(D("0.000015"), table.Rate("btc"));
        Assert.Equal(new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc), table.UpdatedAt);
        // 90 EUR is 100 in the base, and 100 × 0.8 is 80 GBP. Codes match regardless of case, and
        // an unknown code gives null.
        Assert.Equal(D("80"), table.Convert(90, "EUR", "GBP"));
        Assert.Equal(D("9"), table.Convert(10, "usd", "eur"));
        Assert.Null(table.Convert(1, "EUR", "XYZ"));
    }

    /// <summary>
    /// A failed result, no rates, broken JSON or a field of the wrong JSON type each give null
    /// rather than an exception.
    /// </summary>
    [Theory]
    [InlineData("""{"result":"error","base_code":"USD","rates":{"EUR":0.9}}""")]
    [InlineData("""{"result":"success","base_code":"USD","rates":{}}""")]
    [InlineData("{")]
    [InlineData("""{"result":1,"base_code":"USD","rates":{"EUR":0.9}}""")]
    [InlineData("""{"result":"success","base_code":{},"rates":{"EUR":0.9}}""")]
    public void AnOpenErApiReplyThatIsNotATableGivesNone(string json) => Assert.Null(RateParser.ParseOpenErApi(json));

    [Fact]
    public void ACurrencyApiReplyIsReadUnderItsBase()
    {
        const string json = """{"date":"2024-03-05","eur":{"usd":1.08,"gbp":0.85}}""";
        // Rates sit under a key named for the base, so asking with usd finds no such object and
        // gives null; a date that is not a string leaves UpdatedAt null.
        var table = RateParser.ParseCurrencyApi(json, "eur")!;

        Assert.Equal("EUR", table.Base);
        Assert.Equal(D("1"), table.Rate("EUR"));
        Assert.Equal(D("1.08"), table.Rate("USD"));
        Assert.Equal(new DateTime(2024, 3, 5, 0, 0, 0, DateTimeKind.Utc), table.UpdatedAt);
        Assert.Null(RateParser.ParseCurrencyApi(json, "usd"));
        Assert.Null(RateParser.ParseCurrencyApi("""{"date":20240305,"eur":{"usd":1.08}}""", "eur")!.UpdatedAt);
    }

    [Fact]
    public void ARememberedTableIsCachedAndSavedForTheNextService()
    {
        string folder = Path.Combine(Path.GetTempPath(), "priralor-rates-" + Guid.NewGuid().ToString("N"));
        try
        {
            var table = RateParser.ParseOpenErApi(OpenErApi)!;
            var service = new RateService(folder);
            Assert.Null(service.Cached("USD"));

            service.Remember(table);
            // Assert.Same shows that the remembered table itself comes back from memory; a second
            // service on the same folder reads equal rates and times back from disk.
            Assert.Same(table, service.Cached("usd"));

            var saved = new RateService(folder).Cached("USD")!;
            Assert.Equal(table.Rates.OrderBy(r => r.Key), saved.Rates.OrderBy(r => r.Key));
            Assert.Equal((table.FetchedAt, table.UpdatedAt, table.Source), (saved.FetchedAt, saved.UpdatedAt, saved.Source));
            Assert.False(saved.IsStale);
        }
        finally
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void ASavedTableServesEveryCurrencyItHolds()
    {
        string folder = Path.Combine(Path.GetTempPath(), "priralor-rates-" + Guid.NewGuid().ToString("N"));
        try
        {
            new RateService(folder).Remember(RateParser.ParseOpenErApi(OpenErApi)!);
            var service = new RateService(folder);
            // A table saved with USD as its base also serves GBP: 1 / 0.8 = 1.25 USD per GBP. A
            // code the table lacks gives null.
            Assert.Equal(D("1.25"), service.Cached("GBP")!.Convert(1, "GBP", "USD"));
            Assert.Null(service.Cached("XYZ"));
        }
        finally
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }
    }
}
