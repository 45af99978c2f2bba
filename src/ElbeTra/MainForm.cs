/*
 * Builds the tool pages of the main form, each a TableLayoutPanel from OfflinePage whose input
 * controls recompute a result list whenever they change: a month-grid cell tint, saved holidays, a
 * unit and currency converter, a translator, and date-span, date-shift, weekday, age and
 * working-time calculators. Each page keeps its state in locals captured by nested functions and
 * event lambdas, and writes user choices back into _s so they are restored on the next build.
 * Pages read their starting selection from _s, hook events, and then set an initial value so that
 * the handlers run once.
 */
using PriraLor.Core;

namespace ElbeTra;

internal sealed partial class MainForm
{
    /* ---------------- month grid ---------------- */

    /// <summary>Background tint of a grid cell: holidays and weekends of the month shown.</summary>
    private static Func<int, int, string?> CellTint(IReadOnlyList<WeekRow> weeks) => (r, c) =>
    {
        // Row 0 and column 0 of the grid hold headings rather than days, so both indices are
        // shifted down by one. For example, grid cell (2, 3) reads weeks[1].Days[2].
        if (r <= 0 || c <= 0) return null;
        var cell = weeks[r - 1].Days[c - 1];
        // Empty cells and days outside the month shown get no tint.
        if (cell is null || !cell.InPeriod) return null;
        // The holiday check comes before the weekend check, so a holiday on a weekend gets the
        // holiday tint.
        if (cell.HolidayName != null) return "#FFECC8";
        return cell.IsWeekend ? "#EEF1F5" : null;
    };

    /* ---------------- saved holidays ---------------- */

    private TableLayoutPanel SavedHolidaysPage()
    {
        var t = OfflinePage();
        var date = new DateTimePicker { Width = 190, Format = DateTimePickerFormat.Custom };
        var name = new TextBox { Width = 280 };
        var days = new NumericUpDown { Minimum = 1, Maximum = 30, Width = 60 };
        var list = new ListView
        {
            View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.Nonclickable,
            BorderStyle = BorderStyle.FixedSingle, BackColor = Color.White, UseCompatibleStateImageBehavior = false, Dock = DockStyle.Fill,
        };
        list.Columns.Add("Date", 220);
        list.Columns.Add("Name", 420);

        // Rebuilds the whole list from _s.Holidays. Keys are zero-padded year-month-day strings,
        // so sorting them ordinally gives chronological order. Each row's Tag holds its
        // SavedHoliday so that Remove can find it by reference.
        void RefreshList()
        {
            list.Items.Clear();
            foreach (var h in _s.Holidays.OrderBy(x => x.Key, StringComparer.Ordinal))
            {
                // Shows the full date when the key parses in the current calendar; otherwise it
                // falls back to the raw key.
                var label = CalendarKit.DateFromDayKey(h.Key, _cal) is { } d ? CalendarKit.FullDate(d, _cal) : h.Key;
                list.Items.Add(new ListViewItem(new[] { label, h.Name }) { Tag = h });
            }
        }

        var add = new Button { Text = "Save holiday", AutoSize = true };
        add.Click += (_, _) =>
        {
            // An empty or all-blank name becomes "Holiday".
            var holidayName = name.Text.Trim().Length == 0 ? "Holiday" : name.Text.Trim();
            // Saves one entry per day, starting at the picked date. With Days = 3 and name "Fair",
            // the three consecutive days are named "Fair 1", "Fair 2" and "Fair 3". A day whose
            // key is already saved is skipped, but its number is still used up.
            for (var extra = 0; extra < (int)days.Value; extra++)
            {
                var d = date.Value.Date.AddDays(extra);
                // Builds the key as four-digit year, two-digit month and two-digit day; this
                // format keeps the ordinal sort in RefreshList chronological.
                var key = $"{d.Year:0000}-{d.Month:00}-{d.Day:00}";
                if (!_s.Holidays.Any(h => h.Key == key))
                    _s.Holidays.Add(new SavedHoliday
                    {
                        Key = key,
                        Name = days.Value > 1 ? $"{holidayName} {extra + 1}" : holidayName,
                    });
            }
            name.Text = "";
            RefreshList();
        };
        var remove = new Button { Text = "Remove selected", AutoSize = true };
        remove.Click += (_, _) =>
        {
            // Removes from the saved collection, not from the ListView, so iterating SelectedItems
            // here is unaffected; RefreshList then redraws the view.
            foreach (ListViewItem row in list.SelectedItems) _s.Holidays.Remove((SavedHoliday)row.Tag!);
            RefreshList();
        };

        t.Controls.Add(Row(Bold("Date:", date), new Label { Width = 8 }, date, new Label { Width = 8 }, Bold("Name:", name), name, new Label { Width = 8 }, Bold("Days:", days), days, new Label { Width = 6 }, add), 0, 0);
        // Looks up the row panel just placed at (0, 0) so that it can span both columns.
        t.SetColumnSpan(t.GetControlFromPosition(0, 0)!, 2);
        t.Controls.Add(list, 0, 1);
        t.SetColumnSpan(list, 2);
        t.Controls.Add(remove, 0, 2);
        RefreshList();
        return t;
    }

    /* ---------------- converter ---------------- */

    private TableLayoutPanel Converter()
    {
        var t = OfflinePage();
        var kind = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
        // The unit kinds fill the first indices and currency is appended last. Its index therefore
        // equals UnitKinds.All.Length, which IsCurrency relies on.
        foreach (var k in UnitKinds.All) kind.Items.Add(UnitKinds.Title(k));
        kind.Items.Add("Currency · foreign exchange");
        var amount = new TextBox { Width = 200, Text = "1" };
        var refresh = new Button { Text = "Update rates ⟳", AutoSize = true, Visible = false };
        var from = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
        var to = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
        var results = ResultList("Converter");
        var reference = new Label
        {
            AutoSize = true,
            MaximumSize = new Size(900, 0),
            ForeColor = Theme.ToneColor(ResultRow.Tones.Muted),
            Font = Theme.Ui(9),
        };
        var status = new Label
        {
            AutoSize = true,
            MaximumSize = new Size(900, 0),
            ForeColor = Theme.ToneColor(ResultRow.Tones.Muted),
            Font = Theme.Ui(9),
        };
        // State shared by the converter's nested functions. table holds the latest known rate
        // table, rateError the last fetch error, and fetching is true while a request is pending.
        // switching is true while the kind handler repopulates the unit lists, so their change
        // events are ignored during that time.
        var codes = CurrencyCatalogue.Codes.ToList();
        RateTable? table = null;
        string? rateError = null;
        var fetching = false;
        var switching = false;

        bool IsCurrency() => kind.SelectedIndex == UnitKinds.All.Length;

        // Clamps the index so that the currency entry, or no selection, still maps to a valid unit
        // kind.
        UnitKind SelectedKind() => UnitKinds.All[Math.Clamp(kind.SelectedIndex, 0, UnitKinds.All.Length - 1)];

        // Converts between the selected currency codes and remembers them in _s. Combo indices
        // line up with codes because both lists were filled in the same order.
        void UpdateCurrency()
        {
            if (from.SelectedIndex < 0 || to.SelectedIndex < 0) return;
            var a = codes[from.SelectedIndex];
            var b = codes[to.SelectedIndex];
            _s.CurrencyFrom = a;
            _s.CurrencyTo = b;
            // Without rates for both codes, it clears the results and explains why. The message
            // is, in order of priority: a pending fetch, the last error, or the hint to update
            // online.
            if (table is null || table.Rate(a) is null || table.Rate(b) is null)
            {
                results.Items.Clear();
                status.Text = fetching
                    ? "Getting today's rates…"
                    : rateError ?? "No rates yet: connect to the internet once and press Update rates.";
                return;
            }

            var rows = new List<ResultRow>();
            // The headline row appears only when the amount parses and the conversion succeeds.
            // The 1-unit rows in both directions are added independently of it.
            if (Num.Parse(amount.Text) is { } value && table.Convert(value, a, b) is { } converted)
                rows.Add(new ResultRow($"{Num.String(value, 6, true)} {a} in {CurrencyCatalogue.Name(b)}", Num.Money(converted, 2, true) + " " + b, null, ResultRow.Weights.Headline, ResultRow.Tones.Neutral));
            if (table.Convert(Dec.One, a, b) is { } forward)
                rows.Add(new ResultRow("1 " + a + " =", Num.String(forward, 6, true) + " " + b, null, ResultRow.Weights.Primary, ResultRow.Tones.Neutral));
            if (table.Convert(Dec.One, b, a) is { } backward)
                rows.Add(new ResultRow("1 " + b + " =", Num.String(backward, 6, true) + " " + a, null, ResultRow.Weights.Primary, ResultRow.Tones.Neutral));
            Show(results, rows);

            // The status line includes the last error, when there is one, even though older or
            // cached rates are still shown.
            var what = table.UpdatedAt is { } updated ? "rates of " + CalendarKit.LongDate(updated, _cal) : "rates";
            status.Text = $"{what} from {table.Source}, saved {table.AgeDescription}" + (rateError == null ? "" : " · " + rateError) + " · kept for offline use";
            // Takes the first six popular codes other than the source before filtering. Any code
            // the table cannot convert is dropped, so fewer than six may be listed.
            reference.Text = string.Join("     ", CurrencyCatalogue.Popular
                .Where(c => c != a)
                .Take(6)
                .Select(c => table.Convert(Dec.One, a, c) is { } m ? $"1 {a} = {Num.String(m, 4, true)} {c}" : null)
                .Where(line => line != null));
        }

        // Fetches rates based on the current source code. A cached table, if there is one, is
        // shown first, and fetching = true makes the status read "Getting today's rates…" while
        // waiting. force is passed to _rates.Current, and the Update rates button sets it.
        async Task LoadRatesAsync(bool force)
        {
            var code = codes[Math.Max(0, from.SelectedIndex)];
            table = _rates.Cached(code) ?? table;
            fetching = true;
            UpdateCurrency();
            var (fresh, error) = await _rates.Current(code, force);
            fetching = false;
            // A failed fetch keeps the previous table, but still records its error for the status
            // line.
            if (fresh is not null) table = fresh;
            rateError = error;
            // The form may have closed, or the user may have left the currency kind, while the
            // request was pending. In either case the results are not redrawn.
            if (!IsDisposed && IsCurrency()) UpdateCurrency();
        }

        // Entry point for recomputing the converter. Currency goes to UpdateCurrency; other kinds
        // need both indices inside the current unit list before ConverterText.Rows is called.
        void UpdateResults()
        {
            if (IsCurrency()) { UpdateCurrency(); return; }
            var selected = SelectedKind();
            var units = UnitKinds.Units(selected);
            if (from.SelectedIndex < 0 || to.SelectedIndex < 0 || from.SelectedIndex >= units.Count || to.SelectedIndex >= units.Count)
            {
                results.Items.Clear();
                return;
            }
            Show(results, ConverterText.Rows(selected, units[from.SelectedIndex].Id, units[to.SelectedIndex].Id, amount.Text));
        }

        kind.SelectedIndexChanged += (_, _) =>
        {
            // Clearing and refilling from/to fires their SelectedIndexChanged events. switching
            // suppresses those handlers until the lists and selections are consistent.
            switching = true;
            from.Items.Clear(); to.Items.Clear();
            refresh.Visible = IsCurrency();
            status.Text = "";
            if (IsCurrency())
            {
                _s.UnitKind = "currency";
                foreach (var c in codes)
                {
                    var label = c + " · " + CurrencyCatalogue.Name(c);
                    from.Items.Add(label); to.Items.Add(label);
                }
                // Restores the saved currency pair. A code not in the catalogue gives IndexOf -1,
                // which becomes the first code.
                from.SelectedIndex = Math.Max(0, codes.IndexOf(_s.CurrencyFrom));
                to.SelectedIndex = Math.Max(0, codes.IndexOf(_s.CurrencyTo));
                switching = false;
                // Fire-and-forget rate load: the page stays responsive, and LoadRatesAsync redraws
                // when the request finishes.
                _ = LoadRatesAsync(false);
                return;
            }
            var selected = SelectedKind();
            _s.UnitKind = UnitKinds.Id(selected);
            foreach (var u in UnitKinds.Units(selected)) { from.Items.Add(u.Label); to.Items.Add(u.Label); }
            // Uses the first suggested pair for the kind as the default from/to. If an id is not
            // found, FindIndex gives -1, and the selection falls back to the first unit.
            var pair = ConverterText.Pairs(selected).FirstOrDefault();
            var units = UnitKinds.Units(selected).ToList();
            from.SelectedIndex = Math.Max(0, units.FindIndex(u => u.Id == pair.From));
            to.SelectedIndex = Math.Max(0, units.FindIndex(u => u.Id == pair.To));
            reference.Text = string.Join("     ", ConverterText.Reference(selected));
            switching = false;
            UpdateResults();
        };
        amount.TextChanged += (_, _) => UpdateResults();
        from.SelectedIndexChanged += (_, _) =>
        {
            if (switching) return;
            // When the source currency changes away from the table's base, and the table has no
            // rate for the new code, a fresh load is started. The results are recomputed right
            // away either way.
            if (IsCurrency() && table is not null && table.Base != codes[Math.Max(0, from.SelectedIndex)])
            {
                if (table.Rate(codes[from.SelectedIndex]) is null) _ = LoadRatesAsync(false);
            }
            UpdateResults();
        };
        to.SelectedIndexChanged += (_, _) => { if (!switching) UpdateResults(); };
        // Swapping sets both selections, and each change fires its own handler, so results are
        // recomputed (and a currency load may start) without an explicit call here.
        var swap = Btn("⇄", (_, _) =>
        {
            var f = from.SelectedIndex;
            from.SelectedIndex = to.SelectedIndex;
            to.SelectedIndex = f;
        });
        swap.Width = 44;
        refresh.Click += (_, _) => _ = LoadRatesAsync(true);

        t.Controls.Add(Row(Bold("What to measure:", kind), new Label { Width = 10 }, kind), 0, 0);
        t.SetColumnSpan(t.GetControlFromPosition(0, 0)!, 3);
        t.Controls.Add(Row(Bold("Amount", amount), amount, refresh), 0, 1);
        t.SetColumnSpan(t.GetControlFromPosition(0, 1)!, 3);
        var pick = Row(Bold("From", from), from, swap, Bold("To", to), to);
        t.Controls.Add(pick, 0, 2);
        t.SetColumnSpan(pick, 3);
        t.Controls.Add(results, 0, 3);
        t.SetColumnSpan(results, 3);
        t.Controls.Add(reference, 0, 4);
        t.SetColumnSpan(reference, 3);
        t.Controls.Add(status, 0, 5);
        t.SetColumnSpan(status, 3);

        // Setting the kind last fires its SelectedIndexChanged handler after every control is
        // placed, which fills the unit lists and shows the first results. An unknown saved kind
        // falls back to index 0.
        kind.SelectedIndex = _s.UnitKind == "currency"
            ? UnitKinds.All.Length
            : Math.Max(0, Array.FindIndex(UnitKinds.All, k => UnitKinds.Id(k) == _s.UnitKind));
        return t;
    }

    /* ---------------- translate ---------------- */

    private TableLayoutPanel TranslatePage()
    {
        var t = OfflinePage();

        // Source languages start with the Detect entry, so source indices are one ahead of the
        // shared language list; targets have no Detect entry.
        List<TranslationLanguage> sources = [Translate.Detect, .. Translate.Languages];
        var from = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 230 };
        foreach (var l in sources) from.Items.Add(l);

        List<TranslationLanguage> targets = [.. Translate.Languages];
        var to = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 230 };
        foreach (var l in targets) to.Items.Add(l);

        var input = new TextBox { Multiline = true, Height = 130, ScrollBars = ScrollBars.Vertical };
        var output = new TextBox { Multiline = true, Height = 130, ScrollBars = ScrollBars.Vertical, ReadOnly = true, BackColor = Color.White };
        var go = new Button { Text = "Translate", AutoSize = true, UseVisualStyleBackColor = true };
        var note = new Label
        {
            AutoSize = true,
            MaximumSize = new Size(1000, 0),
            ForeColor = Theme.ToneColor(ResultRow.Tones.Muted),
            Font = Theme.Ui(9),
            Text = "Ctrl+Enter translates. The text leaves this computer to reach the translation service.",
        };
        string? detected = null;

        string SourceCode() => sources[Math.Max(0, from.SelectedIndex)].Code;

        string TargetCode() => targets[Math.Max(0, to.SelectedIndex)].Code;

        // Saves the chosen languages and disables the button while the request runs. Any exception
        // is caught and its message is shown in the note instead.
        async Task TranslateAsync()
        {
            _s.TranslateFrom = SourceCode();
            _s.TranslateTo = TargetCode();
            go.Enabled = false;
            note.Text = "Translating…";
            TranslationResult? result = null;
            string? error = null;
            try { result = await Translate.TranslateAsync(input.Text, SourceCode(), TargetCode()); }
            catch (Exception ex) { error = ex.Message; }
            go.Enabled = true;
            // A result without text is treated as a failure; the note then shows the caught error,
            // or nothing if there was none.
            if (result?.Text is { } text)
            {
                output.Text = text;
                // Sets reading direction from the target language, so right-to-left languages
                // display correctly.
                output.RightToLeft = targets[Math.Max(0, to.SelectedIndex)].RightToLeft ? RightToLeft.Yes : RightToLeft.No;
                detected = result.Source;
                // The detected language is named only when the source was set to Detect.
                note.Text = "Translated by " + result.Provider + (detected != null && SourceCode() == Translate.Detect.Code ? " · from " + Translate.Name(detected) : "");
                // Logs the exchange in history with the trimmed input clipped to 60 characters and
                // the output to 80, each with an ellipsis when cut.
                AddHistory("Translate", input.Text.Trim().Length > 60 ? string.Concat(input.Text.Trim().AsSpan(0, 60), "…") : input.Text.Trim(), text.Length > 80 ? string.Concat(text.AsSpan(0, 80), "…") : text);
            }
            else note.Text = error ?? "";
        }

        // Restores the saved languages; a code not found falls back to index 0, which for the
        // source is Detect.
        from.SelectedIndex = Math.Max(0, sources.FindIndex(l => l.Code == _s.TranslateFrom));
        to.SelectedIndex = Math.Max(0, targets.FindIndex(l => l.Code == _s.TranslateTo));

        go.Click += (_, _) => { _ = TranslateAsync(); };
        input.KeyDown += (_, e) => { if (e.Control && e.KeyCode == Keys.Enter) { e.SuppressKeyPress = true; _ = TranslateAsync(); } };
        // The old target becomes the source. The new target is the old source; if the old source
        // was Detect, the language detected by the last translation is used instead, or "en" when
        // none was detected. The target is matched ignoring case, and an unmatched code falls back
        // to index 0. The two text boxes also exchange contents.
        var swap = Btn("⇄", (_, _) =>
        {
            var f = from.SelectedIndex;
            var newFrom = targets[Math.Max(0, to.SelectedIndex)].Code;
            var newTo = f > 0 ? sources[f].Code : detected ?? "en";
            from.SelectedIndex = Math.Max(0, sources.FindIndex(l => l.Code == newFrom));
            to.SelectedIndex = Math.Max(0, targets.FindIndex(l => string.Equals(l.Code, newTo, StringComparison.OrdinalIgnoreCase)));
            (input.Text, output.Text) = (output.Text, input.Text);
        });
        swap.Width = 44;
        var copy = Btn("Copy translation", (_, _) => { if (output.TextLength > 0) Clipboard.SetText(output.Text); });
        // With Detect chosen, the detected language is used; before any translation that value is
        // still null.
        var speakIn = Btn("Read original aloud", (_, _) => Speech.Say(this, input.Text, SourceCode() == Translate.Detect.Code ? detected : SourceCode()));
        var speakOut = Btn("Read translation aloud", (_, _) => Speech.Say(this, output.Text, TargetCode()));

        t.Controls.Add(Row(Bold("From:", from), new Label { Width = 6 }, from, Bold("To: ", to), to, swap), 0, 0);
        t.SetColumnSpan(t.GetControlFromPosition(0, 0)!, 3);
        t.Controls.Add(Bold("Your text", input), 0, 1);
        t.Controls.Add(Bold("Translation", output), 2, 1);
        t.Controls.Add(input, 0, 2);
        t.Controls.Add(new Label { Width = 12 }, 1, 2);
        t.Controls.Add(output, 2, 2);
        t.Controls.Add(Row(go, speakIn, speakOut, copy), 0, 3);
        t.SetColumnSpan(t.GetControlFromPosition(0, 3)!, 3);
        t.Controls.Add(note, 0, 4);
        t.SetColumnSpan(note, 3);
        return t;
    }

    /* ---------------- calendar: span between two dates ---------------- */

    private TableLayoutPanel SpanPage()
    {
        var t = OfflinePage();
        var start = new DateTimePicker { Width = 190, Format = DateTimePickerFormat.Custom };
        var end = new DateTimePicker { Width = 190, Format = DateTimePickerFormat.Custom };
        var include = new CheckBox { Text = "The last day is itself a day (inclusive)", AutoSize = true, Checked = _s.IncludeEnd };
        var results = ResultList("Span");

        // Saves the inclusive choice and shows DateMath.Between's rows for the two picked days.
        void UpdateSpan()
        {
            _s.IncludeEnd = include.Checked;
            Show(results, DateMath.Between(Day(start), Day(end), Options(include.Checked)).Rows);
        }

        include.CheckedChanged += (_, _) => UpdateSpan();
        start.ValueChanged += (_, _) => UpdateSpan();
        end.ValueChanged += (_, _) => UpdateSpan();
        // Assigning both values fires ValueChanged on each picker, so the span is recomputed
        // without a direct call.
        var swap = Btn("Swap ↕", (_, _) => (start.Value, end.Value) = (end.Value, start.Value));

        var presets = new FlowLayoutPanel { AutoSize = true };
        // "Today" resets both dates to today. The other presets keep the start date and move only
        // the end: "+ 7 days" sets the end to 7 days after the current start.
        foreach (var (label, days) in new[] { ("Today", 0), ("+ 7 days", 7), ("+ 30 days", 30) })
        {
            presets.Controls.Add(Btn(label, (_, _) =>
            {
                if (days == 0) start.Value = DateTime.Today;
                end.Value = start.Value.Date.AddDays(days);
            }));
        }

        t.Controls.Add(Row(Bold("From:", start), new Label { Width = 6 }, start, new Label { Width = 10 }, Bold("To: ", end), end, swap, presets), 0, 0);
        t.SetColumnSpan(t.GetControlFromPosition(0, 0)!, 2);
        t.Controls.Add(include, 0, 1);
        t.SetColumnSpan(include, 2);
        t.Controls.Add(new Label
        {
            AutoSize = true,
            Padding = new Padding(0, 6, 0, 10),
            ForeColor = Theme.ToneColor(ResultRow.Tones.Muted),
            Text = "First day to last day is the span. Choosing inclusive counts the last day as well.",
        }, 0, 2);
        t.SetColumnSpan(t.GetControlFromPosition(0, 2)!, 2);
        t.Controls.Add(results, 0, 3);
        t.SetColumnSpan(results, 2);
        return t;
    }

    /* ---------------- calendar: shift a date ---------------- */

    private TableLayoutPanel ShiftPage()
    {
        var t = OfflinePage();
        var start = new DateTimePicker { Width = 190, Format = DateTimePickerFormat.Custom, Value = DateTime.Today };
        var mode = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
        mode.Items.AddRange(new object[] { "calendar days", "working days" });
        mode.SelectedIndex = 0;
        var results = ResultList("Shift a date");
        var amounts = new Dictionary<DateMath.Unit, NumericUpDown>();

        void UpdateShift()
        {
            // Builds one term per unit box, including zeros. In "working days" mode the Days
            // amount is sent as Workdays, so weekends and holidays are handled by DateMath.Shift;
            // years, months and weeks stay calendar units.
            var terms = amounts.Select(kv => new DateMath.Term(kv.Key == DateMath.Unit.Days && mode.SelectedIndex == 1 ? DateMath.Unit.Workdays : kv.Key, (int)kv.Value.Value)).ToList();
            Show(results, DateMath.Shift(Day(start), terms, false, Options(false)).Rows);
        }

        EventHandler changed = (_, _) => UpdateShift();
        var lines = new FlowLayoutPanel { AutoSize = true };
        // Each unit gets its own 0–10000 box. The box is registered in amounts, whose contents
        // UpdateShift reads on every change.
        foreach (var unit in new[] { DateMath.Unit.Years, DateMath.Unit.Months, DateMath.Unit.Weeks, DateMath.Unit.Days })
        {
            var box = new NumericUpDown { Minimum = 0, Maximum = 10000, Width = 64 };
            amounts[unit] = box;
            box.ValueChanged += changed;
            lines.Controls.Add(Row(new Label { Text = unit.ToString(), AutoSize = true, ForeColor = Theme.ToneColor(ResultRow.Tones.Muted), Font = Theme.Ui(9) }, box));
        }
        start.ValueChanged += (_, _) => UpdateShift();
        mode.SelectedIndexChanged += (_, _) => UpdateShift();

        t.Controls.Add(Row(Bold("Shift this date:", start), new Label { Width = 8 }, start, new Label { Width = 8 }, mode), 0, 0);
        t.SetColumnSpan(t.GetControlFromPosition(0, 0)!, 4);
        t.Controls.Add(lines, 0, 1);
        t.SetColumnSpan(lines, 4);
        t.Controls.Add(results, 0, 2);
        t.SetColumnSpan(results, 4);
        return t;
    }

    /* ---------------- calendar: facts of a date, Nth weekday ---------------- */

    private TableLayoutPanel NthWeekdayPage()
    {
        var t = OfflinePage();
        var date = new DateTimePicker { Width = 190, Format = DateTimePickerFormat.Custom, Value = DateTime.Today };
        var nth = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 90 };
        nth.Items.AddRange(new object[] { "first", "second", "third", "fourth", "fifth", "last" });
        nth.SelectedIndex = 0;
        var weekday = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        weekday.Items.AddRange(new object[] { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" });
        weekday.SelectedIndex = 0;
        var month = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        // Skips the first entry of MonthLong, so the combo index plus one is the month number;
        // UpdateLookup depends on that.
        foreach (var m in CalendarKit.MonthLong.Skip(1)) month.Items.Add(m);
        month.SelectedIndex = DateTime.Today.Month - 1;
        var year = new NumericUpDown { Minimum = 1900, Maximum = 2199, Width = 80, Value = DateTime.Today.Year };
        var answer = new Label
        {
            AutoSize = true,
            MaximumSize = new Size(9999, 0),
            Padding = new Padding(0, 8, 0, 8),
            Font = Theme.Ui(11, FontStyle.Bold),
        };
        var results = ResultList("Day facts");

        // Maps the Monday-first combo index to a Sunday-first number. Monday (0) gives 2, Saturday
        // (5) gives 7, and Sunday (6) gives 6 % 7 + 2 = 8, which is greater than 7, so it gives 1.
        int WeekdayNumber() => weekday.SelectedIndex % 7 + 2 <= 7 ? weekday.SelectedIndex + 2 : 1;

        void UpdateLookup()
        {
            Show(results, DateMath.Facts(Day(date), Options(false), null).Rows);
            // "last" (index 5) becomes -1; the others become 1 to 5.
            var occurrence = nth.SelectedIndex == 5 ? -1 : nth.SelectedIndex + 1;
            var day = WeekdayNumber();
            var found = DateMath.NthWeekday(occurrence, day, month.SelectedIndex + 1, (int)year.Value, _cal);
            // Lists the next four occurrences of the chosen weekday, counted from the current UTC
            // time rather than from the picked date.
            var upcoming = DateMath.UpcomingWeekdays(day, DateTime.UtcNow, 4, _cal);
            // A null result means the month has no such occurrence; for example, it may have only
            // four of that weekday when "fifth" is asked for.
            var first = found is { } d
                ? $"{nth.Text} {weekday.Text} of {month.Text} {year.Value}: {CalendarKit.LongDate(d, _cal)}"
                : $"There is no {nth.Text.ToLowerInvariant()} {weekday.Text} in {month.Text} {year.Value}.";
            answer.Text = first + "\nNext " + weekday.Text + "s: " + string.Join(", ", upcoming.Select(u => CalendarKit.FullDate(u, _cal)));
        }

        EventHandler changed = (_, _) => UpdateLookup();
        nth.SelectedIndexChanged += changed;
        weekday.SelectedIndexChanged += changed;
        month.SelectedIndexChanged += changed;
        date.ValueChanged += (_, _) => UpdateLookup();
        year.ValueChanged += (_, _) => UpdateLookup();

        t.Controls.Add(Row(Bold("Date to show:", date), new Label { Width = 10 }, date), 0, 0);
        t.SetColumnSpan(t.GetControlFromPosition(0, 0)!, 2);
        t.Controls.Add(results, 0, 1);
        t.SetColumnSpan(results, 2);
        var q = Row(new Label { Text = "What is the", AutoSize = true }, nth, weekday, new Label { Text = "of", AutoSize = true }, month, year);
        t.Controls.Add(q, 0, 2);
        t.SetColumnSpan(q, 2);
        t.Controls.Add(answer, 0, 3);
        t.SetColumnSpan(answer, 2);
        return t;
    }

    /* ---------------- calendar: age ---------------- */

    private TableLayoutPanel AgePage()
    {
        var t = OfflinePage();
        // Starts the birthday 30 years before today; the "as of" picker keeps its default value.
        var birth = new DateTimePicker { Width = 190, Format = DateTimePickerFormat.Custom, Value = DateTime.Today.AddYears(-30) };
        var on = new DateTimePicker { Width = 190, Format = DateTimePickerFormat.Custom };
        var results = ResultList("Age");

        void UpdateAge()
        {
            Show(results, DateMath.Age(Day(birth), Day(on), Options(false)).Rows);
        }

        birth.ValueChanged += (_, _) => UpdateAge();
        on.ValueChanged += (_, _) => UpdateAge();
        t.Controls.Add(Row(Bold("Birthday:", birth), birth, new Label { Width = 8 }, Bold("as of:", on), on), 0, 0);
        t.SetColumnSpan(t.GetControlFromPosition(0, 0)!, 2);
        t.Controls.Add(results, 0, 1);
        t.SetColumnSpan(results, 2);
        return t;
    }

    /* ---------------- calendar: working time ---------------- */

    private TableLayoutPanel TimePage()
    {
        var t = OfflinePage();
        var from = new DateTimePicker { Format = DateTimePickerFormat.Time, ShowUpDown = true, Width = 120 };
        // Defaults the end to eight hours after the start. Near midnight this wraps to the next
        // morning, which the page presents as an overnight shift.
        var to = new DateTimePicker { Format = DateTimePickerFormat.Time, ShowUpDown = true, Width = 120, Value = from.Value.AddHours(8) };
        var brk = new NumericUpDown { Minimum = 0, Maximum = 720, Width = 80, Value = 30 };
        var rate = new TextBox { Width = 100 };
        var day = new TextBox { Width = 100 };
        var results = ResultList("Working time");

        // Takes only the hour, minute and second from each picker, so their date parts play no
        // role. The break is in whole minutes (0–720). The rate and day boxes are parsed with
        // Num.Parse, and the parsed values, including those of unparseable text, go straight to
        // TimeMath.Duration.
        void UpdateTime()
        {
            var start = new TimeOfDay(from.Value.Hour, from.Value.Minute, from.Value.Second);
            var end = new TimeOfDay(to.Value.Hour, to.Value.Minute, to.Value.Second);
            Show(results, TimeMath.Duration(start, end, (int)brk.Value, Num.Parse(rate.Text), Num.Parse(day.Text)).Rows);
        }

        from.ValueChanged += (_, _) => UpdateTime();
        to.ValueChanged += (_, _) => UpdateTime();
        brk.ValueChanged += (_, _) => UpdateTime();
        rate.TextChanged += (_, _) => UpdateTime();
        day.TextChanged += (_, _) => UpdateTime();

        t.Controls.Add(Row(Bold("From:", from), from, new Label { Width = 6 }, Bold("To:", to), to, new Label { Width = 6 }, Bold("Break:", brk), brk, new Label { Text = "minutes", AutoSize = true }), 0, 0);
        t.SetColumnSpan(t.GetControlFromPosition(0, 0)!, 3);
        t.Controls.Add(Row(Bold("Hourly rate:", rate), rate, new Label { Width = 6 }, Bold("Day:", day), day), 0, 1);
        t.SetColumnSpan(t.GetControlFromPosition(0, 1)!, 3);
        t.Controls.Add(new Label
        {
            AutoSize = true,
            MaximumSize = new Size(600, 0),
            ForeColor = Theme.ToneColor(ResultRow.Tones.Muted),
            Padding = new Padding(0, 6, 0, 8),
            Text = "End before start means an overnight shift.",
        }, 0, 2);
        t.SetColumnSpan(t.GetControlFromPosition(0, 2)!, 3);
        t.Controls.Add(results, 0, 3);
        t.SetColumnSpan(results, 3);
        return t;
    }
}
