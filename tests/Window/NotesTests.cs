/*
 * Checks the notes tab through a fresh window's private controls and settings: typing, trashing
 * and restoring a note, pasting a tab-separated table, importing notes from a sibling Basic
 * settings file, and dropping an empty note. Buttons are pressed by calling their OnClick
 * directly, and notes are read from the window's settings list, so a second window made afterwards
 * shows what the first one stored. Titles carry a new GUID because every test in the run shares
 * the same settings.
 */
using System.Reflection;
using ElbeTra;
using static PriraLor.Tests.WindowTestKit;

namespace PriraLor.Tests;

public class NotesTests
{
    [Fact]
    public void TypedNoteIsTrashedRestoredAndKept() => OnUiThread(() =>
    {
        var title = "Shopping " + Guid.NewGuid().ToString("N");
        using (var form = NewWindow())
        {
            Press(form, "_newNote");
            // The first line becomes the note's title and the rest becomes its body, as the reload
            // below expects.
            Blocks(form).OfType<RichTextBox>().Single().Text = title + "\nmilk";
            Press(form, "_deleteNote");
            var note = Notes(form).Single(n => n.Plain.Title == title);
            Assert.NotNull(note.Trashed);
            Assert.DoesNotContain(note, List(form));

            Press(form, "_trashTab");
            Get<ListBox>(form, "_noteList").SelectedItem = note;
            Press(form, "_restoreNote");
            Assert.Null(note.Trashed);
            Assert.Same(note, Get<ListBox>(form, "_noteList").SelectedItem);
        }
        // The first window is disposed before this one is made, and the restored note comes back
        // untrashed.
        using var again = NewWindow();
        var kept = Notes(again).Single(n => n.Plain.Title == title);
        Assert.Null(kept.Trashed);
        Assert.Equal("milk", kept.Plain.Body);
    });

    [Fact]
    public void PastedTableSortsByNumbers() => OnUiThread(() =>
    {
        using var form = NewWindow();
        Press(form, "_newNote");
        Clipboard.SetText("Price\tFruit\r\n10\tpear\r\n9\tfig\r\n100\tplum");
        // Ctrl+V through the text block's key handler turns the tab-separated clipboard into a
        // table block whose Tag holds the grid.
        Call<object>(form, "TextKey", Blocks(form).OfType<RichTextBox>().Single(), new KeyEventArgs(Keys.Control | Keys.V));
        var table = Blocks(form).Single(c => c.Tag is DataGridView);
        table.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.Text == "Sort A→Z").PerformClick();
        // The header stays in row 0, and the prices sort as numbers, with 9 before 10 and 100
        // rather than in text order.
        Assert.Equal(["Price", "9", "10", "100"], ((DataGridView)table.Tag).Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value));
    });

    [Fact]
    public void BasicNotesAreImportedOnce() => OnUiThread(() =>
    {
        var text = "From Basic " + Guid.NewGuid().ToString("N");
        var basic = Path.Combine(Path.GetDirectoryName(Program.DataFolder)!, "PriraLor Basic", "settings.json");
        Directory.CreateDirectory(Path.GetDirectoryName(basic)!);
        File.WriteAllText(basic, $$"""{"Notes":[{"Text":"{{text}}","Updated":"2024-05-01T10:00:00Z"},{"Text":" "}]}""");
        // The settings are shared by the run: whichever test made a window first has imported already.
        var settings = Program.Settings.Load();
        // Clearing the flag lets the next window import again.
        settings.ImportedBasic = false;
        Program.Settings.Save(settings);
        try
        {
            // Each of two starts in a row must hold exactly one copy of the note, with its 2024
            // date, so the second start does not import it again; saving after each start keeps
            // the flag.
            for (var start = 0; start < 2; start++)
            {
                using var form = NewWindow();
                Assert.Single(Notes(form), n => n.Plain.Title == text && n.Updated.Year == 2024);
                Call<object>(form, "Save");
            }
        }
        finally { File.Delete(basic); }
    });

    [Fact]
    public void AnEmptyNoteMovedPastLeavesTheListWithoutOpeningAnother() => OnUiThread(() =>
    {
        using var form = NewWindow();
        var list = Get<ListBox>(form, "_noteList");
        object Write(string text)
        {
            Press(form, "_newNote");
            Blocks(form).OfType<RichTextBox>().Single().Text = text;
            return list.SelectedItem;
        }
        // The third note is left empty and is still the open one when alpha is selected.
        var (alpha, beta, empty) = (Write("Alpha note"), Write("Beta note"), Write(""));
        list.SelectedItem = alpha;
        list.SelectedItem = beta;
        // Moving away from the empty note removed it from both the list and the settings, and
        // selecting beta opened it.
        Assert.DoesNotContain(empty, List(form));
        Assert.DoesNotContain(empty, Notes(form));
        Assert.Same(beta, Get<SavedNote>(form, "_open"));
    });

    private static List<SavedNote> Notes(MainForm form) => Get<PriraLorSettings>(form, "_s").Notes;

    private static IEnumerable<Control> Blocks(MainForm form) => Get<FlowLayoutPanel>(form, "_blocks").Controls.Cast<Control>();

    private static IEnumerable<object> List(MainForm form) => Get<ListBox>(form, "_noteList").Items.Cast<object>();

    /// <summary>A click on one of the page's buttons, as the window need not be shown.</summary>
    private static void Press(MainForm form, string button) =>
        typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(Get<Button>(form, button), [EventArgs.Empty]);
}
