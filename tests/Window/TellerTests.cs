/*
 * Shows a window and drives its embedded web view: waits for the served page, checks that an
 * escaped path out of the web folder gets a 404, and posts page messages that store a setting,
 * paste and copy.
 */
using System.Text.Json;
using ElbeTra;
using Microsoft.Web.WebView2.WinForms;
using static PriraLor.Tests.WindowTestKit;

namespace PriraLor.Tests;

public class TellerTests
{
    /// <summary>
    /// Pumps window messages for up to 20 seconds until the condition holds, then fails if it still
    /// does not.
    /// </summary>
    private static void PumpUntil(Func<bool> done)
    {
        var until = DateTime.UtcNow.AddSeconds(20);
        while (!done() && DateTime.UtcNow < until) Application.DoEvents();
        Assert.True(done());
    }

    [Fact]
    public void TellerServesItsPageAndAnswersThePage() => OnUiThread(() =>
    {
        using var form = NewWindow();
        form.Show();
        var teller = Get<WebView2>(form, "_teller");
        PumpUntil(() => teller.CoreWebView2?.Loading.IsCompleted == true && teller.CoreWebView2.PageText.Length > 0);
        var web = teller.CoreWebView2!;
        Assert.Contains("200 OK", web.PageText);
        Assert.Contains("\"appName\":\"PriraLor Boost\"", web.DocumentScripts.Single());

        // An escaped step out of the web folder reaches a file beside it, which is not served.
        web.Navigate("https://app.khcalboost/..%2fPriraLor.Core.dll");
        PumpUntil(() => web.Loading.IsCompleted);
        Assert.Contains("404", web.PageText);

        web.PostFromPage("""{"cmd":"set","key":"theme","value":"dark"}""");
        // The set command writes the value under Teller in the settings file right away.
        using (var saved = JsonDocument.Parse(File.ReadAllText(Program.Settings.FilePath)))
            Assert.Equal("dark", saved.RootElement.GetProperty("Teller").GetProperty("theme").GetString());

        Clipboard.SetText("12-30");
        web.PostFromPage("""{"cmd":"paste"}""");
        // A paste before the page says it is ready sends nothing; after ready, the clipboard text
        // goes to the page as one script.
        Assert.Empty(web.Scripts);
        web.PostFromPage("""{"cmd":"ready"}""");
        Assert.Equal("""window.tellerReceive && window.tellerReceive({"text":"12-30"})""", Assert.Single(web.Scripts));

        // Nothing to copy puts a space on the clipboard, as a missing text does.
        web.PostFromPage("""{"cmd":"copy","text":""}""");
        Assert.Equal(" ", Clipboard.GetText());
    });
}
