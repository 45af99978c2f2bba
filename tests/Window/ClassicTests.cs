/*
 * Builds real windows and clicks the Classic, Percent and History pages' own buttons, reading
 * results from labels found by accessible name. The Classic test is one long session, so each
 * block starts from the state the previous one left. Results go through AddHistory into the saved
 * settings, which the tests read back with Program.Settings.Load.
 */
using ElbeTra;
using PriraLor.Core;
using static PriraLor.Tests.WindowTestKit;

namespace PriraLor.Tests;

/// <summary>The Classic, Percent and History tabs, driven through the window's own pages.</summary>
public class ClassicTests
{
    static void Press(Control page, params string[] keys)
    {
        foreach (var key in keys) Find<Button>(page, b => b.Text == key).PerformClick();
    }

    static string Line(Control page, string name) => Find<Label>(page, l => l.AccessibleName == name).Text;

    [Fact]
    public void ClassicComputesChainsRepeatsPercentAndMemoryAndSavesToHistory() => OnUiThread(() =>
    {
        using var form = NewWindow();
        var page = Call<Control>(form, "BuildClassic");

        // 2 + 3 + shows 5 + at once; then 4 and three equals give 9, 13 and 17, adding 4 each
        // time.
        Press(page, "2", "+", "3", "+");
        Assert.Equal("5 +", Line(page, "Expression"));
        Press(page, "4", "=", "=", "=");
        Assert.Equal("17", Line(page, "Display"));

        // 30 + 11 % is 3.3, that is 11% of 30. Equals gives 33.3, M+ stores it, and the memory
        // label shows M.
        Press(page, "C", "3", "0", "+", "1", "1", "%");
        Assert.Equal("3.3", Line(page, "Display"));
        Press(page, "=", "M+", "C");
        Assert.Equal(("0", "M"), (Line(page, "Display"), Line(page, "Memory")));
        Press(page, "MR");
        Assert.Equal("33.3", Line(page, "Display"));
        Press(page, "MC");
        Assert.Equal("", Line(page, "Memory"));

        // After the divide-by-zero message, C brings the display back to 0.
        Press(page, "8", "÷", "0", "=");
        Assert.Equal(Calculator.DivideByZero, Line(page, "Display"));
        Press(page, "C");
        Assert.Equal("0", Line(page, "Display"));

        var roll = Find<ListBox>(page, l => l.AccessibleName == "Roll");
        // The roll lists newest first and must equal the last five calculator entries of the saved
        // history reversed, so history is saved oldest first.
        Assert.Equal(["30 + 3.3 = 33.3", "13 + 4 = 17", "9 + 4 = 13", "5 + 4 = 9", "2 + 3 = 5"], roll.Items.Cast<string>());
        var saved = Program.Settings.Load().History.Where(h => h.Module == "Calculator").Reverse().Take(5).Select(h => $"{h.Expression} = {h.Result}");
        Assert.Equal(roll.Items.Cast<string>(), saved);
        Press(page, "Clear the roll");
        Assert.Empty(roll.Items);

        // A figure brought in by MR, Paste, CE or ⌫ settles the pending operation at the next operator.
        Press(page, "C", "5", "0", "M+");
        Clipboard.SetText("50");
        // MR and Paste bring 50, so 5 + 50 + 1 is 56; CE and ⌫ leave 0, so 5 + 0 + 1 is 6; a
        // second operator replaces the first, giving 5 × 3. The keys sit in the tuple so a failure
        // names its sequence.
        foreach (var (keys, shown) in new[] { ("C 5 + MR + 1 =", "56"), ("C 5 + Paste + 1 =", "56"), ("C 5 + 9 CE + 1 =", "6"), ("C 5 + 3 ⌫ + 1 =", "6"), ("C 5 + × 3 =", "15") })
        {
            Press(page, keys.Split(' '));
            Assert.Equal((keys, shown), (keys, Line(page, "Display")));
        }
    });

    [Fact]
    public void PercentToolsGiveRowsForTheirDefaultsAndThePromptForAnEmptyField() => OnUiThread(() =>
    {
        using var form = NewWindow();
        var page = Call<Control>(form, "BuildPercent");
        // The first list box holds the tools, and each result label's accessible name is its
        // tool's name.
        var tools = Find<ListBox>(page, _ => true);
        Label Result() => Find<Label>(page, l => l.AccessibleName == (string)tools.SelectedItem!);
        // Every tool's default inputs must give a labelled result rather than the prompt.
        for (int i = 0; i < tools.Items.Count; i++)
        {
            tools.SelectedIndex = i;
            Assert.DoesNotContain("Fill in the fields", Result().Text);
            Assert.Contains(": ", Result().Text);
        }
        tools.SelectedIndex = 1;
        Assert.StartsWith("Increased by 15%: 1,380 (+180)", Result().Text);
        // The 15 box is the Increase / Decrease percent; emptying it swaps the result for the
        // prompt.
        Find<TextBox>(page, b => b.Text == "15").Text = "";
        Assert.Equal("Fill in the fields above with numbers to see the Increase / Decrease result.", Result().Text);
        Assert.False(Result().UseMnemonic); // "Tip & Split" is shown with its "&"
    });

    [Fact]
    public void HistoryListsSearchesPinsAndClearsAllButThePinned() => OnUiThread(() =>
    {
        using var form = NewWindow();
        // History is cleared first so that only the two added entries appear.
        Get<PriraLorSettings>(form, "_s").History.Clear();
        var page = Call<Control>(form, "BuildHistory");
        Call<object>(form, "AddHistory", "Percent Lab", "Percent Lab", "Ratio: 2:3");
        Call<object>(form, "AddHistory", "Calculator", "2 + 3", "5");
        var list = Get<ListBox>(form, "_history");
        // The newest entry is listed first, each shown as expression = result.
        Assert.Equal(["2 + 3 = 5", "Percent Lab = Ratio: 2:3"], list.Items.Cast<string>());
        Assert.Equal(2, Program.Settings.Load().History.Count);

        var search = Get<TextBox>(form, "_historySearch");
        // Search ignores case, so ratio finds Ratio.
        search.Text = "ratio";
        Assert.Equal(["Percent Lab = Ratio: 2:3"], list.Items.Cast<string>());
        search.Text = "";

        list.SelectedIndex = 1;
        // Pinning moves the entry to the top, and Clear keeps it.
        Press(page, "📌 Pin");
        Assert.Equal(["Percent Lab = Ratio: 2:3", "2 + 3 = 5"], list.Items.Cast<string>());
        Press(page, "Clear (keeps pinned)");
        Assert.Equal(["Percent Lab = Ratio: 2:3"], list.Items.Cast<string>());
    });
}
