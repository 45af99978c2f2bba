/*
 * Opens the main window to check its tabs and that its size and chosen tab come back in a second
 * window, checks the rules the advanced catalog enforces on its features, and checks that a failed
 * browser start shows a dialog.
 */
using ElbeTra;
using Valnovik.Common;
using static PriraLor.Tests.WindowTestKit;

namespace PriraLor.Tests;

public class WindowTests
{
    [Fact]
    public void WindowOpensWithEveryTabAndBringsBackItsSizeAndTab() => OnUiThread(() =>
    {
        using (var form = NewWindow())
        {
            var tabs = Get<TabControl>(form, "_tabs");
            Assert.Equal(["Calculator", "Classic", "Percent", "Dates", "Time", "Calendar", "Converter", "Translate", "Notes", "History"],
                tabs.TabPages.Cast<TabPage>().Select(p => p.Text));
            form.Show();
            foreach (TabPage page in tabs.TabPages)
            {
                tabs.SelectedTab = page;
                // Messages are pumped before each page's controls are counted.
                Application.DoEvents();
                Assert.True(All(page).Count() > 1, page.Text + " has no page");
            }
            tabs.SelectedIndex = 6;
            form.Size = new Size(1111, 777);
            // Closing stores tab index 6 and the size for the next window.
            form.Close();
        }

        using var again = NewWindow();
        Assert.Equal(6, Get<TabControl>(again, "_tabs").SelectedIndex);
        Assert.Equal(new Size(1111, 777), again.Size);
    });

    [Fact]
    public void AdvancedCatalogRefusesAFeatureWithoutDetailAndARepeatedId()
    {
        LockedFeature Feature(string id, string detail) => new(id, "Title " + id, detail);
        var product = new ProductInfo("P", "P", "p", "1", "", null, null);

        // A detail of only whitespace is refused, as is an id given twice, while two distinct
        // features form one group.
        Assert.Contains("one-sentence detail", Assert.Throws<ArgumentException>(() => new AdvancedCatalog(product, "", [Feature("a", " ")])).Message);
        Assert.Contains("listed twice", Assert.Throws<ArgumentException>(() => new AdvancedCatalog(product, "", [Feature("a", "x"), Feature("a", "y")])).Message);
        Assert.Single(new AdvancedCatalog(product, "pitch", [Feature("a", "x"), Feature("b", "y")]).Groups);
    }

    [Fact]
    public void ABrowserThatCannotStartIsNotedEvenWithNoOwner() => OnUiThread(() =>
    {
        string? shown = null;
        using var closer = new System.Windows.Forms.Timer { Interval = 200 };
        // Every 200 ms the timer looks for a form titled Browser, records its labels joined by
        // bars and closes it.
        closer.Tick += (_, _) =>
        {
            if (Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Browser") is not { } dialog) return;
            shown = string.Join("|", All(dialog).OfType<Label>().Select(l => l.Text));
            dialog.Close();
        };
        closer.Start();

        // Nothing pumps messages after this call, so the dialog's text can only be recorded while
        // Open is still running its own loop.
        Browser.Open("", null);

        Assert.StartsWith("The browser could not be opened|", shown);
    });
}
