using System.Runtime.InteropServices;
using Microsoft.Web.WebView2.WinForms;
using PriraLor.Core;

namespace ElbeTra;

/// <summary>The window's frame: the settings, the tabs, and the helpers every page builds with.</summary>
internal sealed partial class MainForm
{
    /// <summary>
    /// The same id must be passed to UnregisterHotKey, or the shortcut stays registered to this
    /// window.
    /// </summary>
    private const int HotKeyId = 0x5444;
    /// <summary>
    /// The message Windows sends to the window when a hot key registered for it is pressed.
    /// </summary>
    private const int WM_HOTKEY = 0x0312;

    /// <summary>
    /// SetLastError lets Marshal.GetLastWin32Error report why a registration was refused.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    /// <summary>
    /// Loaded as a field initializer, so the settings are in place before the constructor body
    /// reads them.
    /// </summary>
    private readonly PriraLorSettings _s = Program.Settings.Load();
    private readonly KCalendar _cal = KCalendar.Local;
    private readonly TabControl _tabs = new() { Dock = DockStyle.Fill, Padding = new Point(12, 4) };

    // The Teller: its browser control, the global shortcut it got, and the scripts waiting for its page to be ready.
    private readonly WebView2 _teller = new() { Dock = DockStyle.Fill };
    private string? _shortcut;
    private bool _tellerReady;
    private readonly List<string> _tellerPending = [];

    public MainForm()
    {
        Program.ImportBasicNotes(_s);
        Text = Program.Product.DisplayName;
        Font = Theme.Ui(9.75f);
        MinimumSize = new Size(760, 520);
        StartPosition = FormStartPosition.CenterScreen;
        // A saved size below the minimum, or none at all, still opens the window at 760 by 520 or
        // larger.
        Size = new Size(Math.Max(MinimumSize.Width, _s.Width), Math.Max(MinimumSize.Height, _s.Height));

        _tabs.TabPages.Add(Sub("Calculator", BuildTeller()));
        _tabs.TabPages.Add(Sub("Classic", BuildClassic()));
        _tabs.TabPages.Add(Sub("Percent", BuildPercent()));
        _tabs.TabPages.Add(Sub("Dates", BuildDates()));
        _tabs.TabPages.Add(Sub("Time", BuildTime()));
        _tabs.TabPages.Add(Sub("Calendar", BuildCalendar()));
        _tabs.TabPages.Add(Sub("Converter", Converter()));
        var translate = SubTabs();
        translate.TabPages.Add(Sub("Translate", BuildTranslate()));
        translate.TabPages.Add(Sub("Side by side", TranslatePage()));
        _tabs.TabPages.Add(Sub("Translate", translate));
        _tabs.TabPages.Add(Sub("Notes", BuildNotes()));
        _tabs.TabPages.Add(Sub("History", BuildHistory()));
        // A saved tab index outside the tabs now built is clamped, so it cannot throw.
        _tabs.SelectedIndex = Math.Clamp(_s.Tab, 0, _tabs.TabCount - 1);
        // Attached after the restore above, so only the user's own tab changes are written back.
        _tabs.SelectedIndexChanged += (_, _) => _s.Tab = _tabs.SelectedIndex;
        Controls.Add(_tabs);

        FormClosing += (_, _) => Save();
    }

    /// <summary>Keeps the window's size and everything the pages changed.</summary>
    private void Save()
    {
        // Only a normal window's size is kept; a maximized or minimized size would otherwise
        // become the next opening size.
        if (WindowState == FormWindowState.Normal)
        {
            _s.Width = Width;
            _s.Height = Height;
        }
        Program.Settings.Save(_s);
    }

    /// <summary>The saved weekend preset's rule.</summary>
    private WeekendRule Weekend => WeekendRule.ForPreset(_s.Weekend);

    /// <summary>Date options for the window's calendar, with the saved weekend and holidays.</summary>
    private DateOptions Options(bool includeEnd) =>
        DateOptions.For(_cal, includeEnd, Weekend, [.. _s.Holidays.Select(h => new Holiday(h.Key, h.Name))]);

    /// <summary>The picked day, as the instant its day starts in the window's calendar.</summary>
    private DateTime Day(DateTimePicker picker) =>
        CalendarKit.MakeDate(picker.Value.Day, picker.Value.Month, picker.Value.Year, _cal) ?? DateTime.UtcNow;

    /// <summary>Controls side by side, at their own size.</summary>
    private static FlowLayoutPanel Row(params Control[] controls)
    {
        var row = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0, 2, 0, 2) };
        row.Controls.AddRange(controls);
        return row;
    }

    private static Button Btn(string text, EventHandler click)
    {
        var button = new Button { Text = text, AutoSize = true };
        button.Click += click;
        return button;
    }

    /// <summary>The label in front of a control, in bold; a click on it focuses the control.</summary>
    private static Label Bold(string text, Control control)
    {
        var label = new Label { Text = text, AutoSize = true, Font = BoldFont, Margin = new Padding(0, 7, 4, 0) };
        label.Click += (_, _) => control.Focus();
        return label;
    }

    /// <summary>A page laid out in a grid that works with no connection; a results list takes the height left.</summary>
    private static TableLayoutPanel OfflinePage()
    {
        var page = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 4, AutoScroll = true, Padding = new Padding(6) };
        page.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        page.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        page.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        page.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        // Run once the handle exists, after the page's controls are in place. Missing row styles
        // are padded with AutoSize up to each list's row, and that row gets 100%, so the list
        // takes the height left.
        page.HandleCreated += (_, _) =>
        {
            foreach (var list in page.Controls.OfType<ListView>())
            {
                int row = page.GetRow(list);
                while (page.RowStyles.Count <= row) page.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                page.RowStyles[row] = new RowStyle(SizeType.Percent, 100);
            }
        };
        return page;
    }

    /// <summary>Rows of a result in a list made by <see cref="ResultList"/>: label, value and summary, weighted and toned.</summary>
    private static void Show(ListView list, IEnumerable<ResultRow> rows)
    {
        // Columns are added on the first call only; later calls reuse them.
        if (list.Columns.Count == 0)
        {
            list.Columns.Add("", 260);
            list.Columns.Add("", 260);
            list.Columns.Add("", 360);
            list.HeaderStyle = ColumnHeaderStyle.None;
        }
        // One redraw for the whole refill instead of one per item.
        list.BeginUpdate();
        list.Items.Clear();
        foreach (var row in rows)
        {
            // UseItemStyleForSubItems makes the font and colour below apply to all three columns.
            var item = new ListViewItem([row.Label, row.Value, row.SummaryText ?? ""]) { Tag = row, UseItemStyleForSubItems = true };
            // Fonts come from the shared cache, so refilling the list makes no new Font objects.
            item.Font = row.Weight switch
            {
                ResultRow.Weights.Headline => Theme.Ui(12, FontStyle.Bold),
                ResultRow.Weights.Detail => Theme.Ui(9),
                _ => Theme.Ui(9.75f),
            };
            item.ForeColor = Theme.ToneColor(row.Tone);
            list.Items.Add(item);
        }
        list.EndUpdate();
    }

    /// <summary>A form of labelled fields, a label on the left of each.</summary>
    private static TableLayoutPanel Form(params (string Label, Control Field)[] fields)
    {
        var form = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(0, 0, 0, 8) };
        form.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        form.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        foreach (var (label, field) in fields)
        {
            // Label and field alternate, so with two columns each pair fills one row.
            form.Controls.Add(new Label { Text = label, AutoSize = true, Margin = new Padding(0, 7, 10, 0) });
            form.Controls.Add(field);
        }
        return form;
    }

    /// <summary>Where a tool writes its answer as text.</summary>
    private static Label Results(string title) =>
        new() { AccessibleName = title, UseMnemonic = false, Dock = DockStyle.Fill, Font = Mid, Padding = new Padding(0, 6, 0, 0), AutoSize = false };

    /// <summary>What a tool's answer says while a field it needs is empty or unreadable.</summary>
    private static string Prompt(string title) => $"Fill in the fields above with numbers to see the {title} result.";

    private static NumberField NumberBox(string text, int width) => new() { Text = text, Width = width };

    /// <summary>A text box for a number: <see cref="Value"/> is the typed number, or null.</summary>
    private sealed class NumberField : TextBox
    {
        /// <summary>
        /// Null whenever Num.Parse cannot read the text.
        /// </summary>
        public double? Value => Num.Parse(Text) is { } value ? Num.Double(value) : null;
    }
}

/// <summary>The window's fonts and colours.</summary>
internal static class Theme
{
    /// <summary>
    /// Keyed by size and style, so each pair is created once and then reused.
    /// </summary>
    private static readonly Dictionary<(float Size, FontStyle Style), Font> Fonts = [];

    /// <summary>Segoe UI at a size and style, made once and shared by every control that shows it.</summary>
    public static Font Ui(float size, FontStyle style = FontStyle.Regular) =>
        Fonts.TryGetValue((size, style), out var font) ? font : Fonts[(size, style)] = new("Segoe UI", size, style);

    /// <summary>
    /// Positive and Up share the green, Negative and Down share the red; any other tone uses the
    /// system text colour.
    /// </summary>
    public static Color ToneColor(ResultRow.Tones tone) => tone switch
    {
        ResultRow.Tones.Positive or ResultRow.Tones.Up => Color.FromArgb(16, 124, 16),
        ResultRow.Tones.Negative or ResultRow.Tones.Down => Color.FromArgb(196, 43, 28),
        ResultRow.Tones.Muted => Valnovik.Common.ValnovikTheme.SubtleText,
        _ => SystemColors.WindowText,
    };
}
