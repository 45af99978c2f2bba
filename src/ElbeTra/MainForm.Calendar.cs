/*
 * Builds the Calendar tab as a set of sub-pages, then walks the finished control tree to give
 * blank custom-format date pickers the culture's short date. The month grid keeps its anchor day
 * and scope in locals that its local functions share. The arrows, Today and the scope picker
 * change those locals and call Draw, which rebuilds the grid's columns and rows from scratch. The
 * grid is also redrawn when a weekend picker raises WeekendChanged and each time it becomes
 * visible.
 */
using PriraLor.Core;

namespace ElbeTra;

/// <summary>The Calendar tab: the month grid first, then the date and time pages over the core.</summary>
internal sealed partial class MainForm
{
    private Control BuildCalendar()
    {
        var tabs = SubTabs();
        tabs.TabPages.Add(Sub("Month", MonthGrid()));
        tabs.TabPages.Add(Sub("Holidays", SavedHolidaysPage()));
        tabs.TabPages.Add(Sub("Span", SpanPage()));
        tabs.TabPages.Add(Sub("Shift a date", ShiftPage()));
        tabs.TabPages.Add(Sub("Day facts", NthWeekdayPage()));
        tabs.TabPages.Add(Sub("Age", AgePage()));
        tabs.TabPages.Add(Sub("Working time", TimePage()));
        tabs.TabPages.Add(Sub("Date and time span", DateSpan()));
        tabs.TabPages.Add(Sub("Time zones", TimeZones()));
        // Runs after every page is added, so the recursive walk reaches the pickers on all of
        // them.
        ShortDates(tabs);
        return tabs;
    }

    /// <summary>A custom-format picker with no format shows the short date on Windows; Mono draws it blank, so it gets that format.</summary>
    private static void ShortDates(Control root)
    {
        foreach (Control c in root.Controls)
        {
            // Only custom-format pickers with no format string are changed; a picker given its own
            // format keeps it.
            if (c is DateTimePicker { Format: DateTimePickerFormat.Custom, CustomFormat: null } picker)
                picker.CustomFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            ShortDates(c);
        }
    }

    /// <summary>The weeks of the month (or the week, or the months of the year) around a day, with the ISO week first,
    /// weekends and saved holidays tinted; stepped by the scope kept in the settings; the year planner to the clipboard.</summary>
    private Control MonthGrid()
    {
        var anchor = _cal.StartOfDay(DateTime.UtcNow);
        // Falls back to Month when the saved text is not a scope name, for instance when it is
        // empty.
        var scope = Enum.TryParse<CalendarScope>(_s.CalendarScope, out var saved) ? saved : CalendarScope.Month;
        var title = new Label { AutoSize = true, Font = Theme.Ui(12, FontStyle.Bold), Margin = new Padding(8, 5, 8, 0) };
        var scopes = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 90 };
        scopes.Items.AddRange(Enum.GetNames(typeof(CalendarScope)));
        // The index equals the enum value only while the scopes are numbered from zero without
        // gaps, since GetNames lists them in value order.
        scopes.SelectedIndex = (int)scope;
        var grid = new DataGridView
        {
            Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToResizeRows = false, RowHeadersVisible = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, BackgroundColor = SystemColors.Window,
        };

        void Draw()
        {
            var options = Options(false);
            title.Text = CalendarGrid.Title(scope, anchor, options);
            // Both rows and columns go, because the year table and the week table have different
            // columns.
            grid.Rows.Clear();
            grid.Columns.Clear();
            if (scope == CalendarScope.Year)
            {
                foreach (var h in new[] { "Month", "Days", "Workdays", "Weekend days", "Holidays", "First day", "Last day" }) grid.Columns.Add(h, h);
                foreach (var m in CalendarGrid.Year(_cal.Year(anchor), options))
                    grid.Rows.Add(m.Name, m.TotalDays, m.Workdays, m.WeekendDays, m.Holidays, m.FirstWeekday, m.LastWeekday);
            }
            else Weeks(scope == CalendarScope.Month ? CalendarGrid.Month(anchor, options, DateTime.UtcNow) : [CalendarGrid.Week(anchor, options, DateTime.UtcNow)]);
            grid.ClearSelection();
        }

        void Weeks(IReadOnlyList<WeekRow> weeks)
        {
            var tint = CellTint(weeks);
            grid.Columns.Add("Week", "Week");
            foreach (var h in CalendarGrid.WeekdayHeadings()) grid.Columns.Add(h, h);
            for (var r = 0; r < weeks.Count; r++)
            {
                // Column 0 holds the ISO week. Trim drops the space left when a day has no holiday
                // name, so day 5 with none shows as "5".
                var row = grid.Rows[grid.Rows.Add([weeks[r].IsoWeek, .. weeks[r].Days.Select(d => $"{d.DayNumber} {d.HolidayName}".Trim())])];
                for (var c = 1; c <= 7; c++)
                {
                    var day = weeks[r].Days[c - 1];
                    var cell = row.Cells[c];
                    cell.ToolTipText = CalendarKit.LongDate(day.Date, _cal);
                    // The tint lookup is called with the row counted from one and the day column
                    // from 1 to 7.
                    if (tint(r + 1, c) is { } hex) cell.Style.BackColor = ColorTranslator.FromHtml(hex);
                    // && binds tighter than ||, so a day is muted when it is outside the shown
                    // period or, in Day scope, when it is any date other than the anchor.
                    if (!day.InPeriod || scope == CalendarScope.Day && day.Date != anchor) cell.Style.ForeColor = Theme.ToneColor(ResultRow.Tones.Muted);
                    if (day.IsToday) cell.Style.Font = BoldFont;
                }
            }
        }

        void Step(int step)
        {
            // Moves the anchor by the step the arrows pass (-1 or +1), in the current scope, and
            // redraws.
            anchor = CalendarGrid.Shift(anchor, scope, step, _cal);
            Draw();
        }

        scopes.SelectedIndexChanged += (_, _) =>
        {
            scope = (CalendarScope)scopes.SelectedIndex;
            _s.CalendarScope = scope.ToString();
            Draw();
        };
        // The year and the options are read at click time, so the planner follows the anchor shown
        // then.
        var planner = Btn("Copy year planner", (_, _) => Clipboard.SetText(CalendarGrid.PlannerText(_cal.Year(anchor), Options(false))));
        var today = Btn("Today", (_, _) => { anchor = _cal.StartOfDay(DateTime.UtcNow); Draw(); });
        WeekendChanged += Draw;
        // Redrawing on show rebuilds the grid from the current options each time its page is
        // opened.
        grid.VisibleChanged += (_, _) => { if (grid.Visible) Draw(); };
        Draw();
        return Stack(Row(Btn("◀", (_, _) => Step(-1)), today, Btn("▶", (_, _) => Step(1)), scopes, title, planner), grid);
    }
}
