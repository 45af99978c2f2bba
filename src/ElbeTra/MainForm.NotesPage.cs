/*
 * Builds the Notes page and holds the state that MainForm.Notes.cs works on: the note list with
 * its search box and Notes/Trash switches, the formatting bar, the block panel, the attachment bar
 * and a one-second save timer. BuildNotes wires every button and event to the note methods, lays
 * out a fixed-width list column beside the editor, and loads the list once the controls exist.
 * Edits reach disk through the timer's tick or the form's closing, both of which store the open
 * note first.
 */
using System.Runtime.InteropServices;
using Valnovik.Common;

namespace ElbeTra;

/// <summary>The Notes page: the list with its search and Trash, the formatting bar, the open note's blocks and attachments.</summary>
internal sealed partial class MainForm
{
    private readonly TextBox _noteSearch = new() { Dock = DockStyle.Top, PlaceholderText = "Search notes" };
    // Never laid out less than two notes high: squeezed to a pixel, Mono's list scrolls the first note out of sight.
    private readonly ListBox _noteList = new()
    {
        Dock = DockStyle.Fill, DrawMode = DrawMode.OwnerDrawFixed, ItemHeight = 44, IntegralHeight = false, MinimumSize = new Size(0, 100),
    };
    private readonly Button _notesTab = new() { Text = "Notes", AutoSize = true, FlatStyle = FlatStyle.Flat };
    private readonly Button _trashTab = new() { Text = "Trash", AutoSize = true, FlatStyle = FlatStyle.Flat };
    private readonly Button _newNote = new() { Text = "New note", AutoSize = true };
    /// <summary>
    /// Moves the open note to the Trash; shown only in the Notes view.
    /// </summary>
    private readonly Button _deleteNote = new() { Text = "To the Trash", AutoSize = true };
    /// <summary>
    /// Its Tag is set to the "Delete for good" button, so ReloadNotes can show and hide both
    /// together.
    /// </summary>
    private readonly Button _restoreNote = new() { Text = "Restore", AutoSize = true };
    private readonly Button _emptyTrash = new() { Text = "Empty the Trash", AutoSize = true };
    /// <summary>
    /// Built in BuildNotes; it must exist before any of its buttons are added.
    /// </summary>
    private ToolStrip _format;
    /// <summary>
    /// The open note's blocks, top to bottom in saved order; SyncNote reads them back in this
    /// order.
    /// </summary>
    private readonly FlowLayoutPanel _blocks = new()
    {
        Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true,
        Padding = new Padding(8), BackColor = SystemColors.Window,
    };
    private readonly FlowLayoutPanel _attachments = new() { Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(8, 0, 8, 0) };
    /// <summary>
    /// One-shot in practice: the tick handler stops it before saving, and NoteChanged restarts it.
    /// </summary>
    private readonly System.Windows.Forms.Timer _noteSaveTimer = new() { Interval = 1000 };
    /// <summary>
    /// The text box the formatting commands act on; null while no box has been entered since the
    /// last note was opened.
    /// </summary>
    private RichTextBox? _activeText;
    /// <summary>
    /// The note whose blocks are on screen, or null.
    /// </summary>
    private SavedNote? _open;
    /// <summary>
    /// True while lists and blocks are being rebuilt, so selection and text handlers ignore the
    /// changes the code makes.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// Which view is listed: false for live notes, true for the Trash.
    /// </summary>
    private bool _showTrash;

    private Control BuildNotes()
    {
        // The formatting bar is created first; the buttons below are appended to it.
        _format = NotesBar();
        Button(_format, "Highlight", "Highlight", () => { Highlight(); _activeText?.Focus(); });
        Button(_format, "☐ Checklist", "Checklist: a box to tick on each line", () => { Checklist(); _activeText?.Focus(); });
        Button(_format, "Picture…", "Add a picture", InsertPicture);
        Button(_format, "Attach…", "Attach files to this note", AttachFiles);

        var forGood = Btn("Delete for good", (_, _) => DeleteForever());
        _restoreNote.Tag = forGood;
        _restoreNote.Click += (_, _) => RestoreNote();
        _newNote.Click += (_, _) => NewNote();
        _deleteNote.Click += (_, _) => TrashNote();
        _emptyTrash.Click += (_, _) => EmptyTrash();
        // Switching views reloads with no note to keep, so the first note of the new view opens.
        _notesTab.Click += (_, _) => { _showTrash = false; ReloadNotes(null); };
        _trashTab.Click += (_, _) => { _showTrash = true; ReloadNotes(null); };
        // Only what is typed in the box searches: NewNote clears it and picks its own note.
        _noteSearch.TextChanged += (_, _) => { if (_noteSearch.Focused) ReloadNotes(_open); };
        // Picking a note in the list opens it, except while the list is being rebuilt.
        _noteList.SelectedIndexChanged += (_, _) => { if (!_loading) OpenNote(_noteList.SelectedItem as SavedNote); };
        _noteList.DrawItem += DrawNote;
        _blocks.Resize += (_, _) => FitBlocks();
        // Stores the open note, then writes all settings to disk.
        _noteSaveTimer.Tick += (_, _) =>
        {
            _noteSaveTimer.Stop();
            SaveNote();
            Save();
        };
        // Before the frame's own closing handler, which saves the settings.
        FormClosing += (_, _) => SaveNote();

        // A docked control added later is laid out first, so the search box sits at the very top,
        // the view switches below it, the buttons at the bottom, and the list, added first, fills
        // the space left.
        var list = new Panel { Dock = DockStyle.Fill, Padding = new Padding(0, 0, 6, 0) };
        list.Controls.Add(_noteList);
        list.Controls.Add(new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, Controls = { _newNote, _deleteNote, _restoreNote, forGood, _emptyTrash } });
        list.Controls.Add(new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Controls = { _notesTab, _trashTab } });
        list.Controls.Add(_noteSearch);
        var editor = new Panel { Dock = DockStyle.Fill };
        editor.Controls.Add(_blocks);
        editor.Controls.Add(_attachments);
        editor.Controls.Add(_format);

        // The list column is fixed at 270 pixels and the editor takes the rest of the width.
        var page = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(6) };
        page.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 270));
        page.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        page.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        page.Controls.Add(list, 0, 0);
        page.Controls.Add(editor, 1, 0);
        // Fills the list and opens its first note now that every control exists.
        ReloadNotes(null);
        return page;
    }

    /// <summary>A note in the list: its title, and below it when it was last changed.</summary>
    private void DrawNote(object? sender, DrawItemEventArgs e)
    {
        // The background is painted before the index check, so a row without a note still clears.
        e.DrawBackground();
        if (e.Index < 0 || _noteList.Items[e.Index] is not SavedNote n) return;
        var selected = (e.State & DrawItemState.Selected) != 0;
        var flags = TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix;
        var title = new Rectangle(e.Bounds.X + 6, e.Bounds.Y + 4, e.Bounds.Width - 12, 20);
        // The title in bold on the first line; the date goes 19 pixels lower, inside the 44-pixel
        // row.
        TextRenderer.DrawText(e.Graphics, n.Plain.Title, BoldFont, title, selected ? SystemColors.HighlightText : SystemColors.WindowText, flags);
        title.Offset(0, 19);
        // The last change, in local time in the short date and time pattern.
        TextRenderer.DrawText(e.Graphics, n.Updated.ToLocalTime().ToString("g"), Font, title, selected ? SystemColors.HighlightText : ValnovikTheme.SubtleText, flags);
        e.DrawFocusRectangle();
    }

    /// <summary>A button on a tool strip, with its tip, that runs <paramref name="action"/>.</summary>
    private static void Button(ToolStrip bar, string text, string tip, Action action)
    {
        var button = new ToolStripButton(text) { ToolTipText = tip };
        button.Click += (_, _) => action();
        bar.Items.Add(button);
    }

    [DllImport("dwmapi.dll")]
    private static extern int DwmSetWindowAttribute(IntPtr window, int attribute, ref int value, int size);

    /// <summary>Keeps the table's corners square where Windows 11 would round them; without DWM (Mono) they are square already.</summary>
    private static void SquareTableCorner(DataGridView grid)
    {
        var doNotRound = 1; // DWMWA_WINDOW_CORNER_PREFERENCE (33) = DWMWCP_DONOTROUND
        // Where dwmapi.dll can't be loaded the call throws DllNotFoundException, and the table
        // keeps its corners as they are.
        try { DwmSetWindowAttribute(grid.Handle, 33, ref doNotRound, sizeof(int)); }
        catch (DllNotFoundException) { }
    }
}
