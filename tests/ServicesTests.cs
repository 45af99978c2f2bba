/*
 * Drives the converter and translate pages of a new window, and RateService, against a local HTTP
 * server whose address goes into the services environment variable. xUnit makes a new instance per
 * test, so each test gets its own server, disposed afterwards; some tests dispose it early to see
 * offline behaviour. Window work runs inside OnUiThread, and Until pumps messages so the pages'
 * awaited requests can finish before the asserts.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using ElbeTra;
using LocalServices;
using PriraLor.Core;
using static PriraLor.Tests.WindowTestKit;

namespace PriraLor.Tests;

/// <summary>The converter and translate pages, and the rates, against the local stand-in server.</summary>
public sealed class ServicesTests : IDisposable
{
    private readonly Server _server = Serve();

    public void Dispose() => _server.Dispose();

    /// <summary>A server on a free port of 127.0.0.1, with the services setting pointed at it.</summary>
    private static Server Serve(params string[] refused)
    {
        // Binding to port 0 lets the system choose a free port, and the listener is stopped so the
        // server can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // The variable is set before the server starts, so pages and services made afterwards send
        // their requests here.
        Environment.SetEnvironmentVariable(ServiceAddress.Variable, $"http://127.0.0.1:{port}");
        return Server.Start(port, refused);
    }

    /// <summary>A page of a new window; made on the tests' UI thread, its awaits come back through the messages <see cref="Until"/> pumps.</summary>
    private static T Page<T>(string method) => Call<T>(NewWindow(), method);

    private static void Until(Func<bool> done)
    {
        // DoEvents lets work posted back to the UI thread run; after 15 seconds the final assert
        // fails the test instead of waiting on.
        for (var end = DateTime.UtcNow.AddSeconds(15); !done() && DateTime.UtcNow < end; Thread.Sleep(10)) Application.DoEvents();
        Assert.True(done());
    }

    /// <summary>
    /// Invokes the non-public OnClick directly, raising Click without going through PerformClick.
    /// </summary>
    private static void Press(Control page, string text) =>
        typeof(Button).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic)!
            .Invoke(Find<Button>(page, b => b.Text == text), [EventArgs.Empty]);

    [Fact]
    public void ConverterConvertsUnitsAndClearsOnAnUnreadableAmount() => OnUiThread(() =>
    {
        var page = Page<TableLayoutPanel>("Converter");
        All(page).OfType<ComboBox>().First().SelectedIndex = Array.IndexOf(UnitKinds.All, UnitKind.Temperature);
        var amount = All(page).OfType<TextBox>().Single();
        var rows = All(page).OfType<ListView>().Single().Items;
        // The rows follow the text as it changes, with no button; unreadable text empties them.
        amount.Text = "100";
        Assert.Equal("212 °F", rows[0].SubItems[1].Text);
        amount.Text = "abc";
        Assert.Empty(rows);
    });

    [Fact]
    public void ConverterConvertsCurrencyWithTheServersRates() => OnUiThread(() =>
    {
        var page = Page<TableLayoutPanel>("Converter");
        var combos = All(page).OfType<ComboBox>().ToList();
        All(page).OfType<TextBox>().Single().Text = "100";
        // The index just past the unit kinds picks currency, whose rows wait on the server's
        // rates, hence Until.
        combos[0].SelectedIndex = UnitKinds.All.Length;
        combos[1].SelectedIndex = CurrencyCatalogue.Codes.ToList().IndexOf("USD");
        combos[2].SelectedIndex = CurrencyCatalogue.Codes.ToList().IndexOf("AED");
        var rows = All(page).OfType<ListView>().Single().Items;
        Until(() => rows.Count > 0);
        // 100 USD reading as 367.25 AED means the server gives AED a rate of 3.6725.
        Assert.Equal("367.25 AED", rows[0].SubItems[1].Text);
        Assert.Contains("from open.er-api.com", All(page).OfType<Label>().Last().Text);

        // Offline, a new window converts from GBP with the saved USD table, and says the update failed.
        _server.Dispose();
        // With the server gone, the new window's fetch fails and falls back to the USD table the
        // first fetch saved, converting GBP through it.
        var form = NewWindow();
        // The pair is set in the window's settings before the page is built, so the page opens on
        // GBP to USD.
        var settings = Get<PriraLorSettings>(form, "_s");
        (settings.CurrencyFrom, settings.CurrencyTo) = ("GBP", "USD");
        page = Call<TableLayoutPanel>(form, "Converter");
        All(page).OfType<TextBox>().Single().Text = "50";
        All(page).OfType<ComboBox>().First().SelectedIndex = UnitKinds.All.Length;
        var status = All(page).OfType<Label>().Last();
        Until(() => status.Text.Contains("No connection"));
        Assert.Equal("63.29 USD", All(page).OfType<ListView>().Single().Items[0].SubItems[1].Text);
        Assert.Contains("from open.er-api.com, saved just now", status.Text);
    });

    [Fact]
    public async Task SavedRatesServeWhenTheServerIsStopped()
    {
        var folder = Path.Combine(Home, "rates-" + Guid.NewGuid().ToString("N"));
        // The first fetch succeeds and saves the EUR table to the folder. After the stop,
        // forceRefresh makes the next service try the network, fail, and return the saved table
        // with the offline message.
        Assert.Null((await new RateService(folder).Current("EUR")).Error);
        _server.Dispose();
        var (table, error) = await new RateService(folder).Current("EUR", forceRefresh: true);
        Assert.Equal("EUR", table!.Base);
        Assert.Equal("No connection: showing the last rates PriraLor saved, if any.", error);
    }

    [Fact]
    public void TranslatePageTranslatesAndNamesTheDetectedLanguage() => OnUiThread(() =>
    {
        var page = Page<TableLayoutPanel>("TranslatePage");
        // The source text is Arabic and the target is French; the note names the detected source
        // language.
        All(page).OfType<ComboBox>().Last().SelectedIndex = Translate.Languages.ToList().FindIndex(l => l.Code == "fr");
        var boxes = All(page).OfType<TextBox>().ToList();
        boxes[0].Text = "مرحبا صديق";
        var note = All(page).OfType<Label>().Last();
        Press(page, "Translate");
        // The note reads Translating… while the request runs.
        Until(() => note.Text != "Translating…");
        Assert.Equal("bonjour ami", boxes[1].Text);
        Assert.Equal("Translated by Google Translate · from Arabic", note.Text);
    });

    [Fact]
    public void TranslatePageAsksForTextWhenItIsEmpty() => OnUiThread(() =>
    {
        var page = Page<TableLayoutPanel>("TranslatePage");
        var note = All(page).OfType<Label>().Last();
        Press(page, "Translate");
        Until(() => note.Text != "Translating…");
        Assert.Equal("Type some text first", note.Text);
    });

    [Fact]
    public void BuildTranslateFallsBackToMyMemoryWhenGoogleFails() => OnUiThread(() =>
    {
        // A second server, refusing /translate_a, takes over the environment variable, so the
        // first translator fails and MyMemory answers; using stops this server at the end.
        using var failing = Serve("/translate_a");
        var page = Page<Control>("BuildTranslate");
        All(page).OfType<ComboBox>().Last().SelectedIndex = Translate.Languages.ToList().FindIndex(l => l.Code == "es");
        var boxes = All(page).OfType<TextBox>().ToList();
        boxes[0].Text = "Hello world";
        // The note is the label beside the read-aloud button.
        var note = Find<Button>(page, b => b.Text == "🔊 Read aloud").Parent!.Controls.OfType<Label>().Single();
        Press(page, "Translate");
        Until(() => note.Text.Length > 0);
        Assert.Equal("Hola mundo", boxes[1].Text);
        Assert.Equal("Detected English. Translated by MyMemory", note.Text);
    });
}
