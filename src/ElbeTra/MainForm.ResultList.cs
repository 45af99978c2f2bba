/*
 * Builds pages of the main form around a shared result list. ResultList makes a details list whose
 * Ctrl+C, menu copies and history entry all read the ResultRow kept in each item's Tag. NotesBar
 * makes the formatting strip for the notes. DateSpan and TimeZones each pair a row of pickers with
 * such a list, and each defines a local Recompute that rebuilds the rows through Show whenever a
 * picker changes. Each page also calls Recompute once while it is built, so the list is filled
 * before it is first shown.
 */
using PriraLor.Core;

namespace ElbeTra;

internal sealed partial class MainForm : Form
{
    /// <summary>A result list with its shortcuts and menu: copy the rows, copy one value, save the rows to the history.</summary>
    private ListView ResultList(string module)
    {
        var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        // The selected rows (or all of them) as plain text.
        string NoteText()
        {
            // With no selection every row is used, so Ctrl+C and Copy all both work on an
            // unselected list.
            var items = list.SelectedItems.Count > 0 ? list.SelectedItems.Cast<ListViewItem>() : list.Items.Cast<ListViewItem>();
            // Rows carrying a ResultRow give its PlainText, and any other row falls back to its
            // first-column text; rows are joined with the platform newline.
            return string.Join(Environment.NewLine, items.Select(i => i.Tag is ResultRow r ? r.PlainText : i.Text));
        }

        list.KeyDown += (_, e) =>
        {
            // The Items check keeps an empty list from putting an empty string on the clipboard,
            // and e.Handled stops the list's own handling of the key.
            if (e.Control && e.KeyCode == Keys.C && list.Items.Count > 0)
            {
                Clipboard.SetText(NoteText());
                e.Handled = true;
            }
        };

        var menu = new ContextMenuStrip();
        menu.Items.Add("Copy all", null, (_, _) => { if (list.Items.Count > 0) Clipboard.SetText(NoteText()); });
        menu.Items.Add("Copy value", null, (_, _) =>
        {
            // Only the first selected row is used, and only if it carries a ResultRow; otherwise
            // the clipboard is left as it was.
            if (list.SelectedItems.Count > 0 && list.SelectedItems[0].Tag is ResultRow r)
                Clipboard.SetText(r.Value);
        });
        menu.Items.Add("Save to history", null, (_, _) =>
        {
            // Every row carrying a ResultRow is saved, whatever is selected; when there is none,
            // no history entry is added.
            var kept = list.Items.Cast<ListViewItem>().Select(i => i.Tag).OfType<ResultRow>().ToList();
            if (kept.Count == 0) return;
            AddHistory(module, module, ResultRow.Summary(kept));
        });
        list.ContextMenuStrip = menu;
        return list;
    }

    /// <summary>The formatting bar above the notes; every button hands the cursor back to the active note.</summary>
    private ToolStrip NotesBar()
    {
        var bar = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };

        ToolStripButton Add(string text, string tip, Action act, FontStyle style = FontStyle.Regular)
        {
            var button = new ToolStripButton(text) { ToolTipText = tip, Font = new Font("Segoe UI", 10f, style) };
            // The action runs first, and then focus goes back to _activeText when one is set, so
            // typing continues in the note after a click.
            button.Click += (_, _) =>
            {
                act();
                _activeText?.Focus();
            };
            bar.Items.Add(button);
            return button;
        }

        Add("B", "Bold", () => Toggle(FontStyle.Bold), FontStyle.Bold);
        Add("I", "Italic", () => Toggle(FontStyle.Italic), FontStyle.Italic);
        Add("U", "Underline", () => Toggle(FontStyle.Underline), FontStyle.Underline);
        Add("S", "Strikethrough", () => Toggle(FontStyle.Strikeout), FontStyle.Strikeout);
        Add("•", "Bullets", () =>
        {
            var box = _activeText;
            if (box != null) box.SelectionBullet = !box.SelectionBullet;
        });
        Add("▦", "Table", () => AddTable(null, null));

        var sizes = new ToolStripDropDownButton("Size");
        // Each menu item captures its own pt, because foreach gives a fresh variable on each pass;
        // choosing "14 pt" calls SetSize(14).
        foreach (float pt in new[] { 9f, 10f, 11f, 12f, 14f, 16f, 18f, 24f, 32f })
            sizes.DropDownItems.Add(pt + " pt", null, (_, _) => SetSize(pt));
        bar.Items.Add(sizes);
        return bar;
    }

    // -------------------------------------------------------------------------------
    // Span of date & time
    // -------------------------------------------------------------------------------

    private Control DateSpan()
    {
        var results = ResultList("Span of date & time");
        var start = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "dddd, dd MMMM yyyy • hh:mm tt" };
        var end = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "dddd, dd MMMM yyyy • hh:mm tt" };

        // Builds the moment from the picker's day, month, year, hour and minute through the _cal
        // calendar, with seconds set to zero. When MakeDate yields null, the current UTC time is
        // used.
        DateTime Moment(DateTimePicker picker) =>
            CalendarKit.MakeDate(picker.Value.Day, picker.Value.Month, picker.Value.Year, _cal, picker.Value.Hour, picker.Value.Minute, 0) ?? DateTime.UtcNow;

        void Recompute() => Show(results, DateMath.Span(Moment(start), Moment(end), Options(false)).Rows);

        var now = new Button { Text = "Now", AutoSize = true };
        now.Click += (_, _) => start.Value = DateTime.Now;

        start.ValueChanged += (_, _) => Recompute();
        end.ValueChanged += (_, _) => Recompute();
        Recompute();

        var top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        top.Controls.AddRange([new Label { Text = "Start", AutoSize = true }, start, now, new Label { Text = "End", AutoSize = true }, end]);
        var page = new Panel { Dock = DockStyle.Fill };
        // The filling list is added before the Top-docked bar, so the bar claims its strip and the
        // list takes the space that remains.
        page.Controls.Add(results);
        page.Controls.Add(top);
        return page;
    }

    // -------------------------------------------------------------------------------
    // Time zones
    // -------------------------------------------------------------------------------

    private Control TimeZones()
    {
        var zones = TimeZoneInfo.GetSystemTimeZones().ToList();
        var results = ResultList("Time zones");
        var when = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "dddd, dd MMMM yyyy • hh:mm tt" };

        ComboBox ZonePicker(string preferred)
        {
            var box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 420, DropDownWidth = 480 };
            foreach (var zone in zones) box.Items.Add(zone.DisplayName);
            // A zone matches by its own Id or by the IANA id its Windows id converts to. FindIndex
            // gives -1 when nothing matches, and Math.Max turns that into the first zone.
            int match = zones.FindIndex(z => z.Id == preferred || TimeZoneInfo.TryConvertWindowsIdToIanaId(z.Id, out var iana) && iana == preferred);
            box.SelectedIndex = Math.Max(0, match);
            return box;
        }

        var from = ZonePicker(TimeZoneInfo.Local.Id);
        var to = ZonePicker("UTC");

        void Recompute()
        {
            var calendarA = KCalendar.For(zones[Math.Max(0, from.SelectedIndex)]);
            var calendarB = KCalendar.For(zones[Math.Max(0, to.SelectedIndex)]);
            // The picked date and time are read as a moment in the From zone's calendar, with
            // seconds set to zero. When MakeDate yields null, the current UTC time is used.
            var converted = CalendarKit.MakeDate(when.Value.Day, when.Value.Month, when.Value.Year, calendarA, when.Value.Hour, when.Value.Minute, 0) ?? DateTime.UtcNow;
            Show(results, TimeMath.Convert(converted, calendarA, calendarB).Rows);
        }

        var swap = new Button { Text = "⇅ Swap", AutoSize = true };
        // The tuple reads both indexes before assigning either, so neither value is lost. Each
        // assignment raises SelectedIndexChanged, so Recompute runs once for each side.
        swap.Click += (_, _) => (from.SelectedIndex, to.SelectedIndex) = (to.SelectedIndex, from.SelectedIndex);

        var now = new Button { Text = "Now", AutoSize = true };
        now.Click += (_, _) => when.Value = DateTime.Now;

        from.SelectedIndexChanged += (_, _) => Recompute();
        to.SelectedIndexChanged += (_, _) => Recompute();
        when.ValueChanged += (_, _) => Recompute();
        Recompute();

        var top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        top.Controls.AddRange([new Label { Text = "From", AutoSize = true }, from, new Label { Text = "To", AutoSize = true }, to, swap, when, now]);
        var page = new Panel { Dock = DockStyle.Fill };
        page.Controls.Add(results);
        page.Controls.Add(top);
        return page;
    }
}
