/*
 * Builds the contents of the main window's Translate, Dates, Time and History panes. Each builder
 * creates its controls and wires their events to a local closure, usually named recalc, that
 * rebuilds a results text from the current inputs. It calls that closure once so the pane starts
 * filled, then returns the layout. The date tools also subscribe to the form's WeekendChanged
 * event, so changing the weekend setting recomputes them. The translate pane keeps its last result
 * and detected language in captured locals that its handlers share. The history pane works on the
 * fields _history, _historySearch and _s.History, acting on whatever Picked() returns and
 * redrawing through RefreshHistory.
 */
using PriraLor.Core;
using Valnovik.Common;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ElbeTra;

sealed partial class MainForm : Form
{
    // ===== Translate =====

    private Control BuildTranslate()
    {
        // The five rows are the language bar, the input, the input's action row, the output and
        // the output's action row; the two 50% rows split the height left over after the
        // auto-sized rows.
        var pad = new TableLayoutPanel { ColumnCount = 1, RowCount = 5 };
        pad.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        pad.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
        pad.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        pad.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
        pad.RowStyles.Add(new RowStyle(SizeType.AutoSize));

        var row = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Top };
        var from = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 230, DropDownWidth = 280 };
        var to = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 230, DropDownWidth = 280 };
        // The lists are materialised in the same order as the combo items, so a box's
        // SelectedIndex indexes straight back into its list. The source list and the target list
        // are kept apart because they can differ, for example by an "auto" entry.
        var sources = Translate.Sources.ToList();
        var targets = Translate.Languages.ToList();
        foreach (var l in sources) from.Items.Add(l.Label);
        foreach (var l in targets) to.Items.Add(l.Label);
        // FindIndex returns -1 when the code is absent, and Math.Max turns that into 0, so the
        // first entry is selected instead of throwing.
        from.SelectedIndex = Math.Max(0, sources.FindIndex(l => l.Code == "auto"));
        to.SelectedIndex = Math.Max(0, targets.FindIndex(l => l.Code == "en"));

        var swap = new Button { Text = "⇄", Width = 40 };
        var go = new Button { Text = "Translate", AutoSize = true };
        ValnovikTheme.StyleAccentButton(go);
        row.Controls.AddRange(new Control[]
        {
            new Label { Text = "From", AutoSize = true, Margin = new Padding(0, 8, 6, 0) },
            from, swap,
            new Label { Text = "To", AutoSize = true, Margin = new Padding(6, 8, 6, 0) },
            to, go,
        });
        pad.Controls.Add(row, 0, 0);

        var input = new TextBox
        {
            Multiline = true,
            Dock = DockStyle.Fill,
            Font = Mid,
            ScrollBars = ScrollBars.Vertical,
            AcceptsReturn = true,
            PlaceholderText = "Type or paste the text to translate (Ctrl+Enter translates)",
        };
        RtlText.Follow(input);
        pad.Controls.Add(input, 0, 1);

        var act = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Top };
        var speak = new Button { Text = "🔊 Read aloud", AutoSize = true };
        var note = new Label { AutoSize = true, ForeColor = ValnovikTheme.SubtleText, Margin = new Padding(8, 8, 0, 0) };
        act.Controls.AddRange(new Control[] { speak, note });
        pad.Controls.Add(act, 0, 2);

        var output = new TextBox
        {
            Multiline = true, Dock = DockStyle.Fill, Font = Mid,
            ScrollBars = ScrollBars.Vertical, ReadOnly = true, BackColor = SystemColors.Window,
        };
        pad.Controls.Add(output, 0, 3);

        var outputActions = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Top };
        var speakTranslation = new Button { Text = "🔊 Read the translation aloud", AutoSize = true };
        var copyOut = new Button { Text = "Copy the translation", AutoSize = true };
        var attr = new Label
        {
            Text = "Translations come from Google Translate (or MyMemory when it doesn't answer), so the text is sent to them.",
            AutoSize = true, ForeColor = ValnovikTheme.SubtleText, Margin = new Padding(8, 8, 0, 0),
        };
        outputActions.Controls.AddRange(new Control[] { speakTranslation, copyOut, attr });
        pad.Controls.Add(outputActions, 0, 4);

        // Both locals are captured by every handler below. last is cleared at the start of each
        // run, so a failed or rejected run leaves it null. detected survives until a swap clears
        // it.
        TranslationResult? last = null;
        string? detected = null;

        // Disables the Translate button while it runs; each return path re-enables it. The combo
        // indices are read when the request starts.
        async Task runTranslate(bool speakOut)
        {
            last = null;
            go.Enabled = false;
            var text = input.Text;
            if (string.IsNullOrWhiteSpace(text))
            {
                output.Text = "";
                note.Text = $"Type some text first. {Translate.OfflineNote}";
                go.Enabled = true;
                return;
            }
            // The limit counts UTF-16 code units, so 5000 emoji-heavy characters can be rejected
            // sooner than plain text.
            if (text.Length > 5000)
            {
                output.Text = "";
                note.Text = "That text is too long for a translation. Up to 5000 characters per translation.";
                go.Enabled = true;
                return;
            }
            TranslationResult r;
            try { r = await Translate.TranslateAsync(text, sources[from.SelectedIndex].Code, targets[to.SelectedIndex].Code); }
            catch (Exception ex)
            {
                output.Text = "";
                note.Text = $"Could not translate: {ex.Message}. {Translate.OfflineNote}";
                go.Enabled = true;
                return;
            }
            last = r;
            output.Text = r.Text;
            // detected is only overwritten when the provider reports a source, so an earlier
            // detection is kept when a later result has none.
            if (r.Source != null) detected = r.Source;
            // The "Detected" prefix appears only when the reported source differs from the chosen
            // source code. For example, with "auto" chosen and r.Source "fr", the note reads
            // "Detected " plus Translate.Name("fr"), followed by ". Translated by" and the
            // provider.
            note.Text = (r.Source != null && r.Source != sources[from.SelectedIndex].Code
                ? $"Detected {Translate.Name(r.Source)}. " : "") + $"Translated by {r.Provider}";
            go.Enabled = true;
            // Speech runs after the button is re-enabled, in the result's target language or, if
            // none was returned, in the selected target.
            if (speakOut)
                await Speech.Say(this, r.Text, r.Target ?? targets[to.SelectedIndex].Code);
        }

        // The handler is void, so the returned task is discarded.
        go.Click += (_, _) => _ = runTranslate(false);
        input.KeyDown += (_, e) =>
        {
            // SuppressKeyPress stops Ctrl+Enter from also inserting a newline, since the box
            // accepts Return.
            if (e.Control && e.KeyCode == Keys.Enter) { _ = runTranslate(false); e.SuppressKeyPress = true; }
        };
        swap.Click += (_, _) =>
        {
            // With text typed but nothing translated yet, swap translates instead, so there is a
            // result to exchange.
            if (output.Text.Length == 0 && !string.IsNullOrWhiteSpace(input.Text))
            {
                _ = runTranslate(false);
                return;
            }
            // Prefers the detected language over "auto", so the swapped boxes hold real languages.
            // Example: source auto, detected "fr", target "en": the From box moves to "en" and the
            // To box moves to "fr". A code missing from the other list leaves that box unchanged.
            var src = detected ?? sources[from.SelectedIndex].Code;
            var tgt = last?.Target ?? targets[to.SelectedIndex].Code;
            var fromIx = sources.FindIndex(l => l.Code == tgt);
            var toIx = targets.FindIndex(l => l.Code == src);
            if (fromIx >= 0) from.SelectedIndex = fromIx;
            if (toIx >= 0) to.SelectedIndex = toIx;
            // Both are cleared because once the texts are exchanged they no longer describe the
            // output box.
            last = null;
            detected = null;
            (input.Text, output.Text) = (output.Text, input.Text);
        };
        copyOut.Click += (_, _) =>
        {
            if (output.Text.Length == 0) note.Text = "Translate something first; there is not" +
                                           " a translation to copy yet.";
            else { Clipboard.SetText(output.Text); note.Text = "Translation copied."; }
        };
        // With no output yet, this translates with speakOut set so the new translation is read.
        // Otherwise it reads the existing output.
        speak.Click += async (_, _) =>
        {
            if (output.Text.Length == 0) await runTranslate(true);
            else await Speech.Say(this, output.Text, last?.Target ?? targets[to.SelectedIndex].Code);
        };
        speakTranslation.Click += async (_, _) =>
        {
            if (output.Text.Length == 0) note.Text = "Translate something first; there is not" +
                                           " a translation to listen to yet.";
            else await Speech.Say(this, output.Text, last?.Target ?? targets[to.SelectedIndex].Code);
        };
        return pad;
    }

    // ===== tool panes with sub-tabs =====

    static TabControl SubTabs() =>
        new() { Dock = DockStyle.Fill, Padding = new Point(10, 4) };

    /// <summary>
    /// Docking the body to Fill makes it take the whole padded page.
    /// </summary>
    static TabPage Sub(string title, Control body)
    {
        var p = new TabPage(title) { Padding = new Padding(10), UseVisualStyleBackColor = true };
        body.Dock = DockStyle.Fill;
        p.Controls.Add(body);
        return p;
    }

    /// <summary>Puts <paramref name="top"/> at its own height above <paramref name="results"/>.</summary>
    static TableLayoutPanel Stack(Control top, Control results)
    {
        var page = new TableLayoutPanel { ColumnCount = 1, RowCount = 2 };
        page.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        // The results row takes all the height the auto-sized top row leaves.
        page.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        top.Dock = DockStyle.Top;
        page.Controls.Add(top, 0, 0);
        page.Controls.Add(results, 0, 1);
        return page;
    }

    /// <summary>
    /// addDays offsets from today; DatePicker(30), for example, starts thirty days ahead.
    /// </summary>
    static DateTimePicker DatePicker(int addDays = 0) => new()
    {
        Format = DateTimePickerFormat.Long,
        Width = 250,
        Value = DateTime.Today.AddDays(addDays),
    };

    // ===== Dates =====

    private Control BuildDates()
    {
        var tabs = SubTabs();
        tabs.TabPages.Add(Sub("Days Between", DaysBetween()));
        tabs.TabPages.Add(Sub("Add & Subtract", AddSubtract()));
        tabs.TabPages.Add(Sub("Day Facts", DayFacts()));
        tabs.TabPages.Add(Sub("Age", AgeTool()));
        return tabs;
    }

    private Control DaysBetween()
    {
        var start = DatePicker(0);
        var end = DatePicker(30);
        // The checkbox starts from the saved IncludeEnd setting.
        var include = new CheckBox { Text = "Include the end date (adds one day: stays, leave, rentals)", AutoSize = true, Checked = _s.IncludeEnd };
        var wk = WeekendBox();
        var quick = new FlowLayoutPanel { AutoSize = true };
        // Each quick button sets the end to today plus the span, then the start to that end minus
        // the span, so the start is always today. For example, "7 days" gives today to today+7.
        // Each assignment fires ValueChanged, so recalc runs twice.
        foreach (var (label, days) in new[] { ("Today", 0), ("7 days", 7), ("30 days", 30), ("90 days", 90), ("1 year", 365) })
        {
            var button = new Button { Text = label, AutoSize = true };
            button.Click += (_, _) => start.Value = (end.Value = DateTime.Today.AddDays(days)).AddDays(-days);
            quick.Controls.Add(button);
        }
        var swap = new Button { Text = "⇄ Swap", AutoSize = true };
        // A tuple swap; each assignment fires its own ValueChanged.
        swap.Click += (_, _) => (start.Value, end.Value) = (end.Value, start.Value);
        quick.Controls.Add(swap);

        var form = Form(("Start date", start), ("End date", end), ("Weekend", wk), ("", include), ("Quick spans", quick));
        var results = Results("Days Between");

        // Rebuilds the whole text from one DateMath.Between result. The hours line uses the
        // absolute elapsed seconds, so 86400 seconds shows as 24 even when the start is later than
        // the end.
        void recalc()
        {
            var span = DateMath.Between(Day(start), Day(end), Options(include.Checked));
            results.Text =
                $"Days: {Num.Int(span.TotalDays)}{Environment.NewLine}" +
                $"Calendar breakdown: {span.CalendarPhrase}{Environment.NewLine}" +
                $"That is {(Math.Abs(span.ElapsedSeconds) / 3600.0):0.##} hours exactly{Environment.NewLine}" +
                $"Weekend days: {span.WeekendDays}  |  Working days: {span.Workdays}";
        }
        start.ValueChanged += (_, _) => recalc();
        end.ValueChanged += (_, _) => recalc();
        include.CheckedChanged += (_, _) => recalc();
        // The local function stays subscribed for the form's lifetime, so a weekend change
        // recomputes this tool as well.
        WeekendChanged += recalc;
        recalc();
        return Stack(form, results);
    }

    private Control AddSubtract()
    {
        var start = DatePicker(0);
        var mode = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
        mode.Items.AddRange(new object[] { "Add", "Subtract" });
        mode.SelectedIndex = 0;
        var amounts = new Dictionary<DateMath.Unit, NumericUpDown>();
        var amountRow = new FlowLayoutPanel { AutoSize = true, MaximumSize = new Size(900, 0) };
        // One spinner is created per enum value and keyed by its unit; Days starts at 30 and all
        // others start at 0.
        foreach (DateMath.Unit u in Enum.GetValues<DateMath.Unit>())
        {
            var n = new NumericUpDown { Minimum = -100000, Maximum = 100000, Width = 80, Value = u == DateMath.Unit.Days ? 30 : 0 };
            amounts[u] = n;
            amountRow.Controls.Add(new Label { Text = u.ToString(), AutoSize = true, Margin = new Padding(6, 8, 4, 0) });
            amountRow.Controls.Add(n);
        }
        var wk = WeekendBox();
        var form = Form(("From", start), ("", mode), ("Amounts", amountRow), ("Weekend (for workdays)", wk));
        var results = Results("Add & Subtract");

        void recalc()
        {
            var adds = mode.SelectedIndex == 0;
            // Zero amounts are dropped, and Subtract negates each remaining amount. For example,
            // Days 30 in Subtract becomes Term(Days, -30), while a negative amount in Subtract
            // moves the date forward. The int cast fits because the spinners are limited to
            // ±100000.
            var parts = amounts.Where(kv => kv.Value.Value != 0).Select(kv => new DateMath.Term(kv.Key, (int)(adds ? kv.Value.Value : -kv.Value.Value))).ToList();
            var shifted = DateMath.Shift(Day(start), parts, false, Options(false)).Result;
            var date = _cal.Wall(shifted);
            // The last line shows the shifted date itself when it is a workday; otherwise it shows
            // the result of AddWorkdays(shifted, 1).
            results.Text =
                $"Date: {date:yyyy-MM-dd} ({date:dddd})  |  {PriraLor.Core.DayFacts.DaysAgo(start.Value.Date, date)}{Environment.NewLine}" +
                $"Weekday: {date.DayOfWeek}  |  Week {_cal.IsoWeek(shifted)}, day {date.DayOfYear}{Environment.NewLine}" +
                $"Workday it adjusts to: {_cal.Wall(DateMath.IsWorkday(shifted, Options(false)) ? shifted : DateMath.AddWorkdays(shifted, 1, Options(false))):yyyy-MM-dd}";
        }
        start.ValueChanged += (_, _) => recalc();
        mode.SelectedIndexChanged += (_, _) => recalc();
        // Every amount spinner triggers a recompute.
        foreach (var n in amounts.Values) n.ValueChanged += (_, _) => recalc();
        WeekendChanged += recalc;
        recalc();
        return Stack(form, results);
    }

    private Control DayFacts()
    {
        var date = DatePicker(0);
        var wk = WeekendBox();
        var nth = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 90 };
        nth.Items.AddRange(new object[] { "1st", "2nd", "3rd", "4th", "5th", "Last" });
        nth.SelectedIndex = 0;
        var weekday = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        // Fills the items from WeekdayLong entries 2 to 7, then entry 1, because (i - 1) % 7 + 1
        // maps i = 8 back to 1.
        for (int i = 2; i <= 8; i++) weekday.Items.Add(CalendarKit.WeekdayLong[(i - 1) % 7 + 1]);
        weekday.SelectedIndex = 0; // Monday
        var month = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        for (int m = 1; m <= 12; m++) month.Items.Add(CalendarKit.MonthLong[m]);
        // The month list is 1-based by index + 1, so the current month is selected.
        month.SelectedIndex = DateTime.Today.Month - 1;
        var year = new NumericUpDown { Minimum = 1, Maximum = 9999, Value = DateTime.Today.Year, Width = 80 };
        var find = new FlowLayoutPanel { AutoSize = true };
        find.Controls.AddRange(new Control[]
        {
            nth, weekday, new Label { Text = "of", AutoSize = true, Margin = new Padding(4, 8, 4, 0) }, month, year,
        });
        var answer = new Label { AutoSize = true, Font = BoldFont, Margin = new Padding(0, 8, 0, 0) };
        var form = Form(("Date", date), ("Weekend", wk), ("Weekday finder", find), ("", answer));
        var results = Results("Day Facts");

        void recalc()
        {
            var (day, at, options) = (date.Value.Date, Day(date), Options(false));
            // The nearby-events, name-day and season lines are added only when they have content:
            // a non-empty string for nearby events and a non-null string for the other two.
            results.Text =
                $"{day:dddd}, {day:d MMMM yyyy}. {PriraLor.Core.DayFacts.DaysAgo(DateTime.Today, day)}{Environment.NewLine}" +
                $"Day {day.Day} of {DateTime.DaysInMonth(day.Year, day.Month)} in {CalendarKit.MonthLong[day.Month]}{Environment.NewLine}" +
                $"Week {_cal.IsoWeek(at)} of the year{Environment.NewLine}" +
                $"Decade {StudioTool.Decade(day.Year)}, century {StudioTool.Century(day.Year)}{Environment.NewLine}" +
                $"{PriraLor.Core.DayFacts.DayKind(at, options)}{Environment.NewLine}" +
                (PriraLor.Core.DayFacts.NearbyEvents(at, options).Length > 0 ? $"Days away: {PriraLor.Core.DayFacts.NearbyEvents(at, options)}{Environment.NewLine}" : "") +
                (PriraLor.Core.DayFacts.NameDay(at, options) is string nd ? $"{nd}{Environment.NewLine}" : "") +
                (StudioTool.Season(day) is string se ? $"{se}{Environment.NewLine}" : "") +
                $"Weekend days: {Weekend.Summary}";

            // "Last" (index 5) is passed as -1 and the others as 1 to 5. The weekday index is
            // mapped back to the WeekdayLong numbering: index 0 gives 2 and index 6 gives 1. A
            // null result, such as a missing fifth occurrence, shows the fallback text.
            var pick = DateMath.NthWeekday(nth.SelectedIndex == 5 ? -1 : nth.SelectedIndex + 1, (weekday.SelectedIndex + 1) % 7 + 1, month.SelectedIndex + 1, year.Value == 0 ? day.Year : (int)year.Value, _cal);
            answer.Text = pick is { } p ? CalendarKit.LongDate(p, _cal) : "That does not exist in that month.";
        }
        date.ValueChanged += (_, _) => recalc();
        foreach (var ctl in new[] { nth, weekday, month }) ctl.SelectedIndexChanged += (_, _) => recalc();
        year.ValueChanged += (_, _) => recalc();
        WeekendChanged += recalc;
        recalc();
        return Stack(form, results);
    }

    private Control AgeTool()
    {
        // The birth date defaults to thirty years before today.
        var birth = new DateTimePicker { Format = DateTimePickerFormat.Long, Width = 250, Value = DateTime.Today.AddYears(-30) };
        var when = DatePicker(0);
        var form = Form(("Born on", birth), ("Age on", when));
        var results = Results("Age");

        void recalc()
        {
            var (born, on, options) = (Day(birth), Day(when), Options(false));
            // A null age means the birth is after the "on" date. Otherwise the three parts are
            // concatenated, and a null next-birthday part adds nothing.
            if (PriraLor.Core.DayFacts.Age(born, on, options) is string age)
                results.Text = age + PriraLor.Core.DayFacts.TurnsNextAt(born, on, options) + (PriraLor.Core.DayFacts.ToNextBirthday(born, on, options) ?? "");
            else
                results.Text = "Born after that, so there is no age yet.";
        }
        birth.ValueChanged += (_, _) => recalc();
        when.ValueChanged += (_, _) => recalc();
        recalc();
        return Stack(form, results);
    }

    // ===== Time =====

    private Control BuildTime()
    {
        var tabs = SubTabs();
        tabs.TabPages.Add(Sub("Shift & Pay", ShiftTool()));
        tabs.TabPages.Add(Sub("Between Date-Times", SpanTool()));
        tabs.TabPages.Add(Sub("Time Zones", ZoneTool()));
        return tabs;
    }

    /// <summary>
    /// The date part is today, but only TimeOfDay is read later; ShowUpDown gives a spinner instead
    /// of a calendar.
    /// </summary>
    static DateTimePicker TimePicker(int hour, int minute = 0) => new()
    {
        Format = DateTimePickerFormat.Custom,
        CustomFormat = "HH:mm:ss",
        ShowUpDown = true,
        Width = 120,
        Value = DateTime.Today.AddHours(hour).AddMinutes(minute),
    };

    private Control ShiftTool()
    {
        var from = TimePicker(9);
        var to = TimePicker(17, 30);
        // The break is limited to 0–600 minutes.
        var brk = new NumericUpDown { Minimum = 0, Maximum = 600, Value = 30, Width = 80 };
        var rate = NumberBox("", 120);
        var day = NumberBox("8", 120);
        rate.PlaceholderText = "optional";
        var form = Form(("Start", from), ("End (earlier = overnight)", to), ("Break, minutes", brk), ("Hourly rate", rate), ("Standard day, hours", day));
        var results = Results("Shift & Pay");

        void recalc()
        {
            // A negative difference is treated as an overnight shift by adding 24 hours. Example:
            // 22:00 to 06:00 gives -16 h, which becomes 8 h = 480 minutes, minus a 30-minute break
            // leaves 450. Equal times give 0, not 24 hours.
            var work = to.Value.TimeOfDay.Subtract(from.Value.TimeOfDay);
            var minutes = (work.TotalMinutes < 0 ? work.Add(TimeSpan.FromHours(24)).TotalMinutes : work.TotalMinutes) - (int)brk.Value;
            if (minutes < 0) { results.Text = "The break is longer than the shift."; return; }
            var total = TimeSpan.FromMinutes(minutes);
            // Pay appears only when the rate box holds a number.
            double? pay = rate.Value is double h ? total.TotalHours * h : null;
            // Overtime is clamped at zero. With the defaults (9:00–17:30, 30-minute break, 8-hour
            // day), work is exactly 8 hours and the over line shows zero.
            results.Text = $"Worked: {Describe(total)}" +
                $"{(pay is double p ? $"{Environment.NewLine}Pay: {Num.Money(Num.FromDouble(p) ?? Dec.Zero)}" : "")}" +
                $"{(day.Value is double d && d > 0 ? $"{Environment.NewLine}Over the {d:0.##}-hour day: {Describe(TimeSpan.FromHours(Math.Max(0, total.TotalHours - d)))}" : "")}";
        }
        from.ValueChanged += (_, _) => recalc();
        to.ValueChanged += (_, _) => recalc();
        brk.ValueChanged += (_, _) => recalc();
        rate.TextChanged += (_, _) => recalc();
        day.TextChanged += (_, _) => recalc();
        recalc();
        return Stack(form, results);
    }

    private Control SpanTool()
    {
        // The defaults span 09:00 today to 17:30 tomorrow, which is 32.5 wall-clock hours.
        var from = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "ddd d MMM yyyy  HH:mm", Width = 250, Value = DateTime.Now.Date.AddHours(9) };
        var to = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "ddd d MMM yyyy  HH:mm", Width = 250, Value = DateTime.Now.Date.AddDays(1).AddHours(17).AddMinutes(30) };
        var now = new Button { Text = "Now", AutoSize = true };
        now.Click += (_, _) => from.Value = DateTime.Now;
        var form = Form(("From", from), ("", now), ("To", to));
        var results = Results("Between Date-Times");

        void recalc()
        {
            // The absolute value makes the order of the two pickers irrelevant. Both picker values
            // go through _cal.Instant before DateMath.Span measures them.
            var span = TimeSpan.FromSeconds(Math.Abs(DateMath.Span(_cal.Instant(from.Value), _cal.Instant(to.Value), Options(false)).TotalSeconds));
            results.Text =
                $"Exact: {Describe(span)}{Environment.NewLine}" +
                $"Seconds: {Num.Int((long)Math.Round(span.TotalSeconds))}{Environment.NewLine}" +
                $"Hours: {span.TotalHours:0.####}   |   Minutes: {span.TotalMinutes:0.##}{Environment.NewLine}" +
                $"Days: {span.TotalDays:0.####}   |   Weeks: {span.TotalDays / 7:0.####}";
        }
        from.ValueChanged += (_, _) => recalc();
        to.ValueChanged += (_, _) => recalc();
        recalc();
        return Stack(form, results);
    }

    private Control ZoneTool()
    {
        var when = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "ddd d MMM yyyy  HH:mm", Width = 250, Value = DateTime.Now };
        // A single snapshot of the system zones; each combo's index maps into this list.
        var zones = TimeZoneInfo.GetSystemTimeZones().ToList();
        var from = ZoneBox(TimeZoneInfo.Local.Id);
        // The id is in IANA form. When no system zone has that exact id, ZoneBox tries the
        // converted Windows id, then falls back to the first zone.
        var to = ZoneBox("America/New_York");
        var swap = new Button { Text = "⇄ Swap", AutoSize = true };
        // Swapping sets both indices, so recalc runs twice.
        swap.Click += (_, _) => (from.SelectedIndex, to.SelectedIndex) = (to.SelectedIndex, from.SelectedIndex);
        var now = new Button { Text = "Now", AutoSize = true };
        now.Click += (_, _) => when.Value = DateTime.Now;
        var form = Form(("Time", when), ("", now), ("In", from), ("", swap), ("Convert to", to));
        var results = Results("Time Zones");

        ComboBox ZoneBox(string sel)
        {
            var c = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 340 };
            foreach (var z in zones) c.Items.Add(z.DisplayName);
            var ix = zones.FindIndex(z => z.Id == sel);
            if (ix < 0 && TimeZoneInfo.TryConvertIanaIdToWindowsId(sel, out var winId))
                ix = zones.FindIndex(z => z.Id == winId);
            c.SelectedIndex = ix < 0 ? 0 : ix;
            return c;
        }

        void recalc()
        {
            var (zoneA, zoneB) = (zones[from.SelectedIndex], zones[to.SelectedIndex]);
            // The picker's value is passed through zone A's Instant and then zone B's Wall to get
            // the time shown for zone B.
            var there = KCalendar.For(zoneB).Wall(KCalendar.For(zoneA).Instant(when.Value));
            // The offsets line uses the current UTC moment, not the picked time, so across a
            // daylight-saving change it can differ from the offsets in effect at the picked time.
            results.Text =
                $"{when.Value:ddd d MMM yyyy HH:mm}, {zoneA.DisplayName} is {there:ddd d MMM yyyy HH:mm} in {zoneB.DisplayName}.{Environment.NewLine}" +
                $"Now there: {TimeZoneInfo.ConvertTime(DateTime.UtcNow, zoneB):ddd d MMM yyyy HH:mm}{Environment.NewLine}{Environment.NewLine}" +
                $"Offsets now: {zoneA.DisplayName} {TimeMath.SignedOffset((int)zoneA.GetUtcOffset(DateTime.UtcNow).TotalSeconds)}, {zoneB.DisplayName} {TimeMath.SignedOffset((int)zoneB.GetUtcOffset(DateTime.UtcNow).TotalSeconds)}.";
        }
        when.ValueChanged += (_, _) => recalc();
        from.SelectedIndexChanged += (_, _) => recalc();
        to.SelectedIndexChanged += (_, _) => recalc();
        recalc();
        return Stack(form, results);
    }

    // ===== History =====

    private Control BuildHistory()
    {
        // The four rows are the title, the search box, the list (which takes the remaining height)
        // and the button row.
        var page = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 4 };
        page.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        page.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        page.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        page.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        page.Controls.Add(new Label { Text = "History", AutoSize = true, Font = BoldFont, Margin = new Padding(0, 4, 0, 6) }, 0, 0);

        // Kept in a field so RefreshHistory can read the filter; each keystroke refilters the
        // list.
        _historySearch = new TextBox { Dock = DockStyle.Fill, PlaceholderText = "Search everything you have saved", Margin = new Padding(0, 0, 0, 6) };
        _historySearch.TextChanged += (_, _) => RefreshHistory();
        page.Controls.Add(_historySearch, 0, 1);

        // Rows are owner-drawn at a fixed 46-pixel height by DrawHistory.
        _history = new ListBox { Dock = DockStyle.Fill, Font = Mid, IntegralHeight = false, DrawMode = DrawMode.OwnerDrawFixed, ItemHeight = 46 };
        _history.DrawItem += DrawHistory;
        _history.DoubleClick += (_, _) => CopyPicked();
        // Right-click a row to act on it, and have the menu know which row that is
        // (so copy / pin / delete act on the row under the pointer, not the last selection).
        var menu = new ContextMenuStrip();
        menu.Items.Add("Copy the result", null, (_, _) => CopyPicked());
        // Unlike "Copy the result", this copies the whole "expression = result" line.
        menu.Items.Add("Copy", null, (_, _) => { if (Picked() is { } x) Clipboard.SetText(x.Expression + " = " + x.Result); });
        menu.Items.Add("Pin / unpin", null, (_, _) => { if (Picked() is { } x) { x.Pinned = !x.Pinned; RefreshHistory(); } });
        menu.Items.Add("Delete", null, (_, _) => { if (Picked() is { } x) { _s.History.Remove(x); RefreshHistory(); } });
        _history.ContextMenuStrip = menu;
        _history.MouseDown += (_, e) =>
        {
            if (e.Button != MouseButtons.Right) return;
            var ix = _history.IndexFromPoint(e.Location);
            // IndexFromPoint gives -1 over empty space, and then the previous selection is left as
            // it was.
            if (ix >= 0) _history.SelectedIndex = ix;
        };
        page.Controls.Add(_history, 0, 2);

        var actions = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Top };
        var pin = new Button { Text = "📌 Pin", AutoSize = true };
        pin.Click += (_, _) => { if (Picked() is { } h) { h.Pinned = !h.Pinned; RefreshHistory(); } };
        var copy = new Button { Text = "Copy all", AutoSize = true };
        // Copies the entries in _shown, one "expression = result" per line, and does nothing when
        // that list is empty.
        copy.Click += (_, _) => { if (_shown.Count > 0) Clipboard.SetText(string.Join(Environment.NewLine, _shown.Select(h => h.Expression + " = " + h.Result))); };
        var clear = new Button { Text = "Clear (keeps pinned)", AutoSize = true };
        // Pinned entries survive; the view is redrawn afterwards.
        clear.Click += (_, _) => { _s.History.RemoveAll(h => !h.Pinned); RefreshHistory(); };
        actions.Controls.AddRange(new Control[] { pin, copy, clear });
        page.Controls.Add(actions, 0, 3);

        // Fills the list once at build time, before the page is returned.
        RefreshHistory();
        return page;
    }

    void CopyPicked()
    {
        // The property pattern requires a picked entry whose Result is non-null and non-empty;
        // otherwise the clipboard is left alone.
        if (Picked() is { Result.Length: > 0 } h) Clipboard.SetText(h.Result);
    }
}
