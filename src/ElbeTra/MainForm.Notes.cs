/*
 * Runs the notes editor: a list of saved notes, filtered by Trash view and search, and an editor
 * that shows the open note as a stack of rich text and table blocks. ReloadNotes fills the list
 * and calls OpenNote. OpenNote first copies on-screen edits back with SyncNote, drops abandoned
 * empty notes, then rebuilds the block controls. Each edit restarts a one-second timer through
 * NoteChanged. The shared _loading flag stops changes made by the code from counting as edits or
 * reopening notes. Trash, restore and permanent delete change the settings' note list, save, and
 * reload; attachments are files copied into a folder for each note.
 */
using System.Diagnostics;
using System.Globalization;
using PriraLor.Core;
using Valnovik.Common;

namespace ElbeTra;

sealed partial class MainForm
{
    // Replace the whole note list with what the current view (and search) should show,
    // then open a note in it.
    void ReloadNotes(SavedNote? select)
    {
        // The edits on screen belong to the note still open, so they are stored before the list is
        // rebuilt.
        SyncNote();
        // While set, the list's SelectedIndexChanged handler does nothing, so clearing and
        // refilling the items doesn't open notes one by one.
        _loading = true;
        var search = _noteSearch.Text.Trim().ToLowerInvariant();
        // Trashed notes show only in the Trash view and live notes only in the Notes view. The
        // search is case-insensitive over the title and body joined by a newline, and the newest
        // change comes first.
        var shown = _s.Notes.Where(n => n.Trashed is not null == _showTrash)
            .Where(n => search.Length == 0 || (n.Plain.Title + "\n" + n.Plain.Body).ToLowerInvariant().Contains(search))
            .OrderByDescending(n => n.Updated).ToList();
        _noteList.BeginUpdate();
        _noteList.Items.Clear();
        foreach (var n in shown) _noteList.Items.Add(n);
        _noteList.EndUpdate();
        // Falls back to the first shown note (or null on an empty list) when the wanted note is
        // filtered out, for example when it is live but the Trash view is on.
        if (select is null || !shown.Contains(select)) select = shown.FirstOrDefault();
        _noteList.SelectedItem = select;
        _loading = false;
        _notesTab.Font = _showTrash ? Font : BoldFont;
        _trashTab.Font = _showTrash ? BoldFont : Font;
        _newNote.Visible = _deleteNote.Visible = !_showTrash;
        // The Restore button's Tag holds the "Delete for good" button set up in BuildNotes, so
        // both appear only in the Trash view.
        _restoreNote.Visible = ((Button)_restoreNote.Tag!).Visible = _emptyTrash.Visible = _showTrash;
        _format.Enabled = !_showTrash;
        // Opens the note even when it was already selected, because setting SelectedItem under
        // _loading didn't open it.
        OpenNote(select);
    }

    void OpenNote(SavedNote? n)
    {
        // Stores the outgoing note's edits before _open is replaced; afterwards they would land on
        // the wrong note.
        SyncNote();
        // Passes the incoming note as the one to keep, so a brand-new empty note being opened
        // survives.
        RemoveEmptyNotes(n);
        _open = n;
        // Keeps the new boxes' TextChanged handlers, fired as their text is loaded, from
        // restarting the save timer.
        _loading = true;
        _blocks.SuspendLayout();
        // Copies the controls to a list first because removing them changes the collection being
        // walked; each is disposed, not only removed.
        foreach (Control c in _blocks.Controls.Cast<Control>().ToList())
        {
            _blocks.Controls.Remove(c);
            c.Dispose();
        }
        // The old text boxes are gone, so the formatting commands have no target until a new box
        // is entered.
        _activeText = null;
        if (n is not null)
        {
            // A note with no blocks still gets one empty text box to type in.
            if (n.Blocks.Count == 0) n.Blocks.Add(new SavedBlock());
            foreach (SavedBlock b in n.Blocks)
                _blocks.Controls.Add(b.Kind == "table" ? TableBlock(b.Cells) : TextBlock(b));
            // A note ending in a table gets an empty text box after it so there is somewhere to
            // type below; SyncNote trims it again if it stays empty.
            if (n.Blocks[^1].Kind == "table") _blocks.Controls.Add(TextBlock(new SavedBlock()));
        }
        // Trashed notes are shown read-only; SyncNote also skips them.
        _blocks.Enabled = n is not null && n.Trashed is null;
        _blocks.ResumeLayout();
        FitBlocks();
        ShowAttachments();
        _loading = false;
    }

    // Brand-new notes only exist once you've typed something. Throw away any empty
    // one you moved along from (but never the note you're opening).
    void RemoveEmptyNotes(SavedNote? keep)
    {
        // Suppresses the list's selection handler while items are removed.
        _loading = true;
        // Skips the note to keep, the open note and trashed notes. ToList takes a snapshot because
        // the loop removes from _s.Notes.
        foreach (var n in _s.Notes.Where(n => n != keep && n != _open && n.Trashed is null && n.IsEmpty).ToList())
        {
            _s.Notes.Remove(n);
            _noteList.Items.Remove(n);
        }
        _loading = false;
    }

    void NewNote()
    {
        // A new note is live, so the list switches back to the Notes view.
        if (_showTrash) _showTrash = false;
        // Ids are one more than the highest in use, or 1 for the first note: with ids 1 and 4 the
        // new note gets 5.
        var n = new SavedNote { Id = _s.Notes.Count == 0 ? 1 : _s.Notes.Max(x => x.Id) + 1, Blocks = { new() } };
        _s.Notes.Add(n);
        // Clearing the search shows the new note. The search box's handler reloads only while the
        // box has focus, so this doesn't trigger a reload of its own.
        _noteSearch.Text = "";
        ReloadNotes(n);
        // Puts the caret at the end of the new note's text box so typing can start at once.
        FocusLastText();
    }

    // Moves the note to the Trash; an empty one is just binned.
    void TrashNote()
    {
        if (_open is null) return;
        SyncNote();
        var n = _open;
        // A note with nothing in it is removed outright rather than moved to the Trash.
        if (n.IsEmpty)
        {
            _open = null;
            _s.Notes.Remove(n);
        }
        else n.Trashed = DateTime.UtcNow;
        _open = null;
        Save();
        ReloadNotes(null);
    }

    void RestoreNote()
    {
        var n = _open;
        if (n is null) return;
        n.Trashed = null;
        // Marking it as just changed makes the restored note sort to the top of the Notes list.
        n.Updated = DateTime.UtcNow;
        _showTrash = false;
        Save();
        ReloadNotes(n);
    }

    bool ConfirmDelete(string heading, string text)
    {
        var page = new TaskDialogPage
        {
            Caption = Program.Product.DisplayName,
            Heading = heading,
            Text = text,
            Buttons = { TaskDialogButton.Cancel },
            Icon = TaskDialogIcon.Warning
        };
        // A custom button is inserted before Cancel, and the caller's answer is whether that exact
        // button object was clicked; closing the dialog any other way returns false.
        var delete = new TaskDialogButton("Delete", true, true);
        page.Buttons.Insert(0, delete);
        var picked = TaskDialog.ShowDialog(this, page, TaskDialogStartupLocation.CenterOwner);
        return picked == delete;
    }

    void DeleteForever()
    {
        var n = _open;
        if (n is null || !ConfirmDelete($"Delete \"{n.Plain.Title}\" for good?",
            "It can't be restored afterwards.")) return;
        // The note's attachment folder goes along with it; it can't be restored afterwards.
        DeleteAttachmentFiles(n);
        _s.Notes.Remove(n);
        _open = null;
        Save();
        ReloadNotes(null);
    }

    void EmptyTrash()
    {
        // Materialized so the count in the prompt and the loop below both work on the same
        // snapshot while notes are removed.
        var gone = _s.Notes.Where(n => n.Trashed is not null).ToList();
        // The prompt reads "1 note" or "3 notes". An empty Trash returns without asking.
        if (gone.Count == 0 || !ConfirmDelete(
            $"Delete the {gone.Count} note{(gone.Count == 1 ? "" : "s")} in the Trash for good?",
            "They can't be restored afterwards.")) return;
        foreach (var n in gone)
        {
            DeleteAttachmentFiles(n);
            _s.Notes.Remove(n);
        }
        _open = null;
        Save();
        ReloadNotes(null);
    }

    // Copy what's on screen into the open note. Called before anything else touches it,
    // and on every save, so nothing you typed is lost.
    void SyncNote()
    {
        // Does nothing while controls are being loaded, when nothing is open, before the block
        // panel exists, or for a trashed note whose blocks are disabled.
        if (_open is null || _blocks is null || _loading || _open.Trashed is not null) return;
        var blocks = new List<SavedBlock>();
        foreach (Control c in _blocks.Controls)
        {
            // A RichTextBox becomes a text block. An empty box stores "" as its rich text, so no
            // formatting-only content is kept.
            if (c is RichTextBox box)
                blocks.Add(new SavedBlock { Rtf = box.TextLength == 0 ? "" : box.Rtf ?? "", Plain = box.Text });
            else if (c.Tag is DataGridView grid)
                blocks.Add(new SavedBlock { Kind = "table", Cells = GridCells(grid) });
        }
        // Don't keep empty paragraphs piling up at the end of the note.
        while (blocks.Count > 1 && blocks[^1].Kind == "text" && blocks[^1].Plain.Length == 0
               && blocks[^2].Kind == "table") blocks.RemoveAt(blocks.Count - 1);
        // Each block's kind and text are joined with a \x01 separator into one signature, so
        // opening and leaving a note without edits changes neither its Updated time nor its place
        // in the list.
        var before = string.Join("\x01", _open.Blocks.Select(b => b.Kind + b.Rtf + b.PlainText));
        var after = string.Join("\x01", blocks.Select(b => b.Kind + b.Rtf + b.PlainText));
        if (before == after) return;
        _open.Blocks = blocks;
        _open.Updated = DateTime.UtcNow;
        // Repaints the list so the open note's title and date follow the edit.
        _noteList.Invalidate();
    }

    void SaveNote()
    {
        SyncNote();
        // Null keeps no note apart from the open one, so any other empty notes are dropped.
        RemoveEmptyNotes(null);
    }

    void NoteChanged()
    {
        if (_loading) return;
        // Stopping and starting again pushes the save back: typing steadily saves once, one second
        // after the last change.
        _noteSaveTimer.Stop();
        _noteSaveTimer.Start();
    }

    RichTextBox TextBlock(SavedBlock b)
    {
        var box = new RichTextBox
        {
            BorderStyle = BorderStyle.None,
            ScrollBars = RichTextBoxScrollBars.None,
            Font = Mid,
            DetectUrls = true,
            Height = 40,
            Margin = new Padding(0, 2, 0, 2),
            AcceptsTab = true,
            EnableAutoDragDrop = true,
            BackColor = SystemColors.Window
        };
        // Invalid rich text makes the Rtf setter throw ArgumentException; the block then falls
        // back to its plain text.
        if (b.Rtf.Length > 0) try { box.Rtf = b.Rtf; } catch (ArgumentException) { box.Text = b.Plain; }
        else box.Text = b.Plain;
        // Sets the reading direction from the loaded text before any handler is attached.
        Direction(box);
        // Scrollbars are off, so the box grows with its content: content height plus 10, never
        // below 36 pixels.
        box.ContentsResized += (_, e) => box.Height = Math.Max(36, e.NewRectangle.Height + 10);
        // Remembers the last text box entered; the formatting bar, picture insertion and table
        // paste act on it.
        box.Enter += (_, _) => _activeText = box;
        box.TextChanged += (_, _) => { Direction(box); NoteChanged(); };
        box.LinkClicked += (_, e) =>
        {
            // A link that can't be opened is ignored without a message.
            try { Process.Start(new ProcessStartInfo(e.LinkText!) { UseShellExecute = true }); }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException) { }
        };
        box.MouseUp += (_, e) => ToggleCheck(box, e.Location);
        box.KeyDown += (_, e) => TextKey(box, e);
        return box;
    }

    // Right-aligned when the text is in a right-to-left language, left-aligned otherwise.
    // Setting RightToLeft rebuilds the formatted text, so the copy is kept across it.
    static void Direction(RichTextBox box)
    {
        // Only a change in direction does any work, so typing in the same script costs nothing
        // here.
        var rtl = NoteText.IsRightToLeft(box.Text) ? RightToLeft.Yes : RightToLeft.No;
        if (box.RightToLeft == rtl) return;
        var rtf = box.Rtf ?? "";
        var start = box.SelectionStart;
        var length = box.SelectionLength;
        box.RightToLeft = rtl;
        // Puts back the formatted text only if the direction switch altered it, then restores the
        // selection.
        if (box.Rtf != rtf) box.Rtf = rtf;
        box.Select(start, length);
    }

    void TextKey(RichTextBox box, KeyEventArgs e)
    {
        if (e.Control && e.KeyCode == Keys.B) { Toggle(FontStyle.Bold); e.SuppressKeyPress = true; return; }
        if (e.Control && e.KeyCode == Keys.I) { Toggle(FontStyle.Italic); e.SuppressKeyPress = true; return; }
        if (e.Control && e.KeyCode == Keys.U) { Toggle(FontStyle.Underline); e.SuppressKeyPress = true; return; }
        // Ctrl+V or Shift+Insert (&& binds tighter than ||). When the clipboard text parses as a
        // table, a table block is added after this box instead of pasting the text.
        if (e.Control && e.KeyCode == Keys.V || e.Shift && e.KeyCode == Keys.Insert)
            if (Clipboard.ContainsText() && NoteTables.Parse(Clipboard.GetText()) is { } table)
            {
                AddTable(table, box);
                e.SuppressKeyPress = true;
                return;
            }
        if (e.KeyCode == Keys.Enter && !e.Shift)
        {
            // A checklist line continues with a fresh box; pressing Enter on an empty
            // box ends the list.
            var line = box.GetLineFromCharIndex(box.SelectionStart);
            // The checklist test looks at the first character of the caret's line; -1 or an index
            // past the end means no such line.
            var first = box.GetFirstCharIndexFromLine(line);
            var text = box.Text;
            if (first >= 0 && first < text.Length && (text[first] == '☐' || text[first] == '☑'))
            {
                var eol = text.IndexOf('\n', first);
                // A line of at most two characters holds only the box ("☐ " or "☐"). Enter then
                // deletes the box and ends the list instead of adding a line. "☐ milk" is 6 long,
                // so it continues with "\n☐ " at the caret.
                if ((eol < 0 ? text.Length : eol) - first <= 2)
                {
                    box.Select(first, Math.Min(2, text.Length - first));
                    box.SelectedText = "";
                    e.SuppressKeyPress = true;
                }
                else
                {
                    box.SelectedText = "\n☐ ";
                    e.SuppressKeyPress = true;
                }
            }
        }
    }

    void Toggle(FontStyle style)
    {
        if (_activeText is not { } box) return;
        // With no SelectionFont (a mixed selection) the box's own font is the base.
        var f = box.SelectionFont ?? box.Font;
        // XOR flips only the given style bit and keeps the others.
        box.SelectionFont = new Font(f, f.Style ^ style);
    }

    void SetSize(float pt)
    {
        if (_activeText is not { } box) return;
        var f = box.SelectionFont ?? box.Font;
        // Sizes of 15 points and up turn bold on and smaller ones turn it off: 18 gives bold 18pt,
        // 11 gives regular 11pt.
        box.SelectionFont = new Font(f.FontFamily, pt, pt >= 15 ? f.Style | FontStyle.Bold : f.Style & ~FontStyle.Bold);
    }

    void Highlight()
    {
        if (_activeText is not { } box) return;
        var yellow = Color.FromArgb(255, 241, 118);
        // Colors are compared by ARGB value because Color equality also compares whether a color
        // is named. A selection already yellow goes back to the box's background; anything else
        // turns yellow.
        box.SelectionBackColor = box.SelectionBackColor.ToArgb() == yellow.ToArgb() ? box.BackColor : yellow;
        // Text on a yellow highlight is set to black.
        if (box.SelectionBackColor.ToArgb() == yellow.ToArgb()) box.SelectionColor = Color.Black;
    }

    void Checklist()
    {
        if (_activeText is not { } box) return;
        var first = box.GetLineFromCharIndex(box.SelectionStart);
        var last = box.GetLineFromCharIndex(box.SelectionStart + box.SelectionLength);
        // Walks from the last line up so inserting or removing two characters at a line's start
        // doesn't shift the start of lines not yet handled.
        for (var line = last; line >= first; line--)
        {
            var start = box.GetFirstCharIndexFromLine(line);
            if (start < 0) continue;
            var text = box.Text;
            // A line starting with a box loses it and the space after it; any other line gets "☐ "
            // in front. Mixed selections are toggled line by line.
            if (start < text.Length && (text[start] == '☐' || text[start] == '☑'))
            {
                box.Select(start, Math.Min(2, text.Length - start));
                box.SelectedText = "";
            }
            else
            {
                box.Select(start, 0);
                box.SelectedText = "☐ ";
            }
        }
    }

    // Click on the ☐ symbol to tick or un-tick it.
    static void ToggleCheck(RichTextBox box, Point at)
    {
        // Both the character at the click and the one before it are checked, since the returned
        // index can fall on either side of the symbol.
        var pos = box.GetCharIndexFromPosition(at);
        var text = box.Text;
        foreach (var i in new[] { pos, pos - 1 })
            if (i >= 0 && i < text.Length && (text[i] == '☐' || text[i] == '☑'))
            {
                // Ticks only when the click lands in an 18×22 pixel area at the symbol's top-left,
                // so clicks elsewhere on the line just move the caret.
                var r = new Rectangle(box.GetPositionFromCharIndex(i), new Size(18, 22));
                if (!r.Contains(at)) continue;
                var caret = box.SelectionStart;
                box.Select(i, 1);
                box.SelectedText = text[i] == '☐' ? "☑" : "☐";
                // Restores the caret, which replacing the symbol had moved.
                box.Select(caret, 0);
                break;
            }
    }

    void FocusLastText()
    {
        // Does nothing when the note has no text box.
        if (_blocks.Controls.OfType<RichTextBox>().LastOrDefault() is not { } box) return;
        box.Focus();
        box.Select(box.TextLength, 0);
    }

    // Every block is as wide as there's room.
    void FitBlocks()
    {
        // The width is the client width less padding, the vertical scrollbar and 4 pixels, at
        // least 200. With a 600-pixel client and 16 of padding and a 17-pixel scrollbar, each
        // block is 563 wide.
        var width = Math.Max(200, _blocks.ClientSize.Width - _blocks.Padding.Horizontal
                                  - SystemInformation.VerticalScrollBarWidth - 4);
        foreach (Control c in _blocks.Controls) c.Width = width;
    }

    void InsertPicture()
    {
        var box = _activeText;
        if (box is null)
        {
            // With no box entered yet, the picture goes into the note's last text box; with no
            // note open there is none and nothing happens.
            FocusLastText();
            box = _activeText;
            if (box is null) return;
        }
        using var pick = new OpenFileDialog
        {
            Filter = "Pictures|*.png;*.jpg;*.jpeg;*.gif;*.bmp;*.tif;*.tiff;*.webp|All files|*.*",
            Title = "Add a picture"
        };
        if (pick.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            using var image = Image.FromFile(pick.FileName);
            var maxWidth = 640; // screen pixels
            // Wider pictures are scaled to 640 pixels while keeping proportions, and smaller ones
            // stay as they are: 1280×960 scales by 0.5 to 640×480.
            var scale = Math.Min(1.0, (double)maxWidth / Math.Max(image.Width, 1));
            using var small = new Bitmap(image, new Size(Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale))));
            using var png = new MemoryStream();
            small.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            // Reserves two hex characters per PNG byte, or no starting capacity when doubling the
            // length would overflow an int.
            var hex = new System.Text.StringBuilder(png.Length > int.MaxValue / 2 ? 0 : (int)png.Length * 2);
            foreach (var b in png.ToArray()) hex.Append(b.ToString("x2"));
            // Embeds the PNG as hex in a \pngblip group. The goal sizes are in twips at 15 per
            // pixel (1440 per inch at 96 dpi), so 640 pixels become 9600.
            box.SelectedRtf = $@"{{\rtf1\ansi{{\pict\pngblip\picw{small.Width}\pich{small.Height}\picwgoal{small.Width * 15}\pichgoal{small.Height * 15} {hex}}}}}";
        }
        catch (Exception ex) when (ex is OutOfMemoryException or IOException or ArgumentException or System.Runtime.InteropServices.ExternalException)
        {
            // An unreadable or unsupported file shows a warning and leaves the note unchanged.
            ValnovikDialogs.Note(this, Program.Product.DisplayName, "Couldn't add that picture", ex.Message, TaskDialogIcon.Warning);
        }
    }

    // Files attached to a note live in the app's data folder, one folder per note.
    string AttachmentFolder(SavedNote n) => Path.Combine(Program.DataFolder, "Attachments", n.Id.ToString(CultureInfo.InvariantCulture));

    void AttachFiles()
    {
        var n = _open;
        if (n is null) return;
        // Several files can be picked at once.
        using var pick = new OpenFileDialog { Multiselect = true, Title = "Attach files to this note" };
        if (pick.ShowDialog(this) != DialogResult.OK) return;
        var folder = AttachmentFolder(n);
        try
        {
            Directory.CreateDirectory(folder);
            foreach (var source in pick.FileNames)
            {
                var name = Path.GetFileName(source);
                var copy = Path.Combine(folder, name);
                // A name already in the folder gets a number before its extension: "report.pdf"
                // becomes "report 2.pdf", then "report 3.pdf".
                for (var i = 2; File.Exists(copy); i++)
                    copy = Path.Combine(folder, $"{Path.GetFileNameWithoutExtension(name)} {i}{Path.GetExtension(name)}");
                File.Copy(source, copy);
                // Only the file name is stored; the full path is rebuilt from the note's folder
                // whenever it is needed.
                n.Attachments.Add(Path.GetFileName(copy));
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Files copied before the failure stay attached; the rest of the picked files are
            // skipped.
            ValnovikDialogs.Note(this, Program.Product.DisplayName, "Couldn't attach that file", ex.Message, TaskDialogIcon.Warning);
        }
        // The note is marked changed and the attachment bar redrawn even after a failure, to show
        // what did get copied.
        n.Updated = DateTime.UtcNow;
        ShowAttachments();
        _noteList.Invalidate();
    }

    // The open note's attachments, as links to open or reveal — plus a menu on each one.
    void ShowAttachments()
    {
        _attachments.SuspendLayout();
        // Each old link owns its own context menu, so both are disposed before the bar is
        // refilled.
        foreach (Control c in _attachments.Controls.Cast<Control>().ToList())
        {
            c.ContextMenuStrip?.Dispose();
            c.Dispose();
        }
        _attachments.Controls.Clear();
        if (_open is { } n) foreach (var name in n.Attachments.ToList())
        {
            // Each link's handlers capture their own note, name and path.
            var path = Path.Combine(AttachmentFolder(n), name);
            var link = new LinkLabel { Text = "📎 " + name, AutoSize = true, Margin = new Padding(0, 4, 14, 4) };
            link.LinkClicked += (_, _) =>
            {
                try { Process.Start(new ProcessStartInfo(path) { UseShellExecute = true }); }
                catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException) { }
            };
            var menu = new ContextMenuStrip();
            menu.Items.Add("Open", null, (_, _) =>
            {
                try { Process.Start(new ProcessStartInfo(path) { UseShellExecute = true }); }
                catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException) { }
            });
            menu.Items.Add("Show in File Explorer", null, (_, _) =>
                Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{path}\"") { UseShellExecute = true }));
            menu.Items.Add("Remove from the note", null, (_, _) =>
            {
                // Unlinks the file from the note before deleting it; a file that can't be deleted
                // stays on disk but is no longer listed.
                n.Attachments.Remove(name);
                try { File.Delete(path); } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
                n.Updated = DateTime.UtcNow;
                ShowAttachments();
            });
            link.ContextMenuStrip = menu;
            _attachments.Controls.Add(link);
        }
        _attachments.ResumeLayout();
    }

    void DeleteAttachmentFiles(SavedNote n)
    {
        // Deletes the note's whole attachment folder, subfolders included; file-system errors are
        // ignored.
        try { if (Directory.Exists(AttachmentFolder(n))) Directory.Delete(AttachmentFolder(n), true); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }

    // Rows/columns arrive as a list of cell rows; without any, a blank 3×3 table is added.
    void AddTable(List<List<string>>? cells, RichTextBox? after = null)
    {
        if (_open is null) return;
        // Null cells give a blank 3×3 table.
        cells ??= new List<List<string>> { new() { "", "", "" }, new() { "", "", "" }, new() { "", "", "" } };
        after ??= _activeText;
        // The table goes right after the given or active text box, or at the end when no box is
        // known.
        var where = after is null ? _blocks.Controls.Count : _blocks.Controls.GetChildIndex(after) + 1;
        var table = TableBlock(cells);
        _blocks.Controls.Add(table);
        _blocks.Controls.SetChildIndex(table, where);
        // Every table is followed by a text box, so there is always a place to type below it. A
        // new box is added unless a RichTextBox already sits just after the table. For a note with
        // one box: the table lands at index 1, the count is 2, so a box is added at 2.
        if (where + 1 >= _blocks.Controls.Count || _blocks.Controls[where + 1] is not RichTextBox)
        {
            var text = TextBlock(new SavedBlock());
            _blocks.Controls.Add(text);
            _blocks.Controls.SetChildIndex(text, where + 1);
        }
        FitBlocks();
        // Counts as an edit, so the one-second save timer picks up the new table.
        NoteChanged();
    }
}
