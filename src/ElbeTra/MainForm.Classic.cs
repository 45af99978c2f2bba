/*
 * Builds the Classic calculator page around one Calculator instance that every handler shares. Key
 * buttons, typed characters, Delete and Ctrl+V all go through Press or Paste. These act on the
 * calculator and then call Refresh, which redraws the display, expression, memory mark and roll,
 * and forwards to the history any tape lines newer than recorded. The page is a KeyPad that can
 * hold focus, and clicks hand focus back to it.
 */
using PriraLor.Core;
using Valnovik.Common;

namespace ElbeTra;

internal sealed partial class MainForm
{
    /// <summary>The keys of the Classic tab, row by row.</summary>
    private static readonly string[] ClassicKeys =
    [
        "MC", "MR", "M+", "M−",
        "%", "CE", "C", "⌫",
        "1/x", "x²", "√", "÷",
        "7", "8", "9", "×",
        "4", "5", "6", "−",
        "1", "2", "3", "+",
        "±", "0", ".", "=",
    ];

    /// <summary>The Classic tab: a pocket calculator over <see cref="Calculator"/>, its keys, the keyboard, paste and the roll.
    /// The page itself takes the focus (a click on it or on a key hands it back), and its KeyPress and KeyDown read the keyboard,
    /// so typing reaches it and not the window's tabs.</summary>
    private Control BuildClassic()
    {
        var calc = new Calculator();
        // The page has two columns: a fixed 440-pixel one for the screen, keys and actions, and a
        // filling one for the roll. Of its three rows, the middle one takes the spare height.
        var page = new KeyPad { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 3 };
        page.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 440));
        page.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        page.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        page.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        page.RowStyles.Add(new RowStyle(SizeType.AutoSize));

        var expression = new Label { AccessibleName = "Expression", Dock = DockStyle.Fill, Height = 24, TextAlign = ContentAlignment.BottomRight, ForeColor = ValnovikTheme.SubtleText, Font = Mid };
        var display = new Label { AccessibleName = "Display", Dock = DockStyle.Fill, Height = 56, TextAlign = ContentAlignment.MiddleRight, Font = Big, AutoEllipsis = true };
        var memory = new Label { AccessibleName = "Memory", AutoSize = true, Font = BoldFont, Margin = new Padding(0, 24, 0, 0) };
        var screen = new TableLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, ColumnCount = 2 };
        screen.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        screen.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        screen.Controls.Add(expression, 1, 0);
        screen.Controls.Add(memory, 0, 1);
        screen.Controls.Add(display, 1, 1);
        page.Controls.Add(screen, 0, 0);

        var roll = new ListBox { AccessibleName = "Roll", Dock = DockStyle.Fill, Font = Mid, IntegralHeight = false };
        page.Controls.Add(roll, 1, 0);
        page.SetRowSpan(roll, 2);

        int recorded = 0; // the last roll line sent to the history
        void Refresh()
        {
            display.Text = calc.Display;
            expression.Text = calc.Expression;
            memory.Text = calc.HasMemory ? "M" : "";
            foreach (var line in calc.Tape.TakeWhile(t => t.Id > recorded).Reverse())
                AddHistory("Calculator", line.Expression, line.ResultText);
            // Max keeps recorded from going back when the tape holds lower ids.
            if (calc.Tape.Count > 0) recorded = Math.Max(recorded, calc.Tape[0].Id);
            // BeginUpdate and EndUpdate hold off repainting while the list is emptied and
            // refilled.
            roll.BeginUpdate();
            roll.Items.Clear();
            foreach (var line in calc.Tape) roll.Items.Add($"{line.Expression} = {line.ResultText}");
            roll.EndUpdate();
        }

        // Maps each key text to a calculator action; the minus is U+2212, as in ClassicKeys. Only
        // digits reach the default arm, which turns "7" into 7 by subtracting '0'.
        Action Act(string key) => key switch
        {
            "MC" => calc.MemoryClear,
            "MR" => calc.MemoryRecall,
            "M+" => calc.MemoryAdd,
            "M−" => calc.MemorySubtract,
            "%" => calc.Percent,
            "CE" => calc.ClearEntry,
            "C" => calc.ClearAll,
            "⌫" => calc.Backspace,
            "1/x" => calc.Reciprocal,
            "x²" => calc.Square,
            "√" => calc.SquareRoot,
            "÷" => () => calc.Press(Calculator.Operation.Divide),
            "×" => () => calc.Press(Calculator.Operation.Multiply),
            "−" => () => calc.Press(Calculator.Operation.Subtract),
            "+" => () => calc.Press(Calculator.Operation.Add),
            "±" => calc.ToggleSign,
            "." => calc.DecimalPoint,
            "=" => calc.PressEquals,
            _ => () => calc.Digit(key[0] - '0'),
        };
        void Press(string key) { Act(key)(); Refresh(); }
        void Paste() { if (calc.Paste(Clipboard.GetText())) Refresh(); }

        // The 28 keys in rows of four give 7 rows, each 100/7 percent high.
        var keys = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 4, RowCount = ClassicKeys.Length / 4 };
        for (int i = 0; i < 4; i++) keys.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25));
        for (int i = 0; i < keys.RowCount; i++) keys.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / keys.RowCount));
        foreach (var key in ClassicKeys)
        {
            // Focus goes back to the page after the press, so the next typed key is heard by the
            // page and not by the button.
            var button = Btn(key, (_, _) => { Press(key); page.Focus(); });
            (button.AutoSize, button.Dock, button.Font) = (false, DockStyle.Fill, Mid);
            keys.Controls.Add(button);
        }
        page.Controls.Add(keys, 0, 1);

        var actions = Row(
            Btn("Paste", (_, _) => Paste()),
            Btn("Copy the roll", (_, _) => { if (calc.Tape.Count > 0) Clipboard.SetText(calc.TapeText()); }),
            Btn("Clear the roll", (_, _) => { calc.ClearTape(); Refresh(); }));
        // The action buttons hand focus back too, after their own click handlers have run.
        foreach (Control button in actions.Controls) button.Click += (_, _) => page.Focus();
        page.Controls.Add(actions, 0, 2);
        page.SetColumnSpan(actions, 2);

        // The roll gets the same handlers, since a click on it takes the focus from the page.
        foreach (var target in new Control[] { page, roll })
        {
            target.KeyPress += (_, e) =>
            {
                // Both '.' and ',' give the point, '-' gives the U+2212 minus, Enter ('\r') gives
                // = and Escape gives C.
                string? key = e.KeyChar switch
                {
                    >= '0' and <= '9' => e.KeyChar.ToString(),
                    '.' or ',' => ".",
                    '+' => "+",
                    '-' => "−",
                    '*' => "×",
                    '/' => "÷",
                    '%' => "%",
                    '=' or '\r' => "=",
                    '\b' => "⌫",
                    '\u001b' => "C",
                    _ => null,
                };
                if (key is null) return;
                Press(key);
                e.Handled = true;
            };
            // Delete and Ctrl+V come through KeyDown, because Delete gives no KeyPress character
            // and the control character Ctrl+V gives is not mapped above.
            target.KeyDown += (_, e) =>
            {
                if (e.KeyCode == Keys.Delete) Press("CE");
                else if (e.Control && e.KeyCode == Keys.V) Paste();
                else return;
                e.Handled = true;
            };
        }
        // Taking the focus when shown lets typing work as soon as the tab is opened.
        page.VisibleChanged += (_, _) => { if (page.Visible) page.Focus(); };
        Refresh();
        return page;
    }

    /// <summary>A page that takes the keyboard focus, so that its own KeyPress and KeyDown hear the keys typed on it.</summary>
    private sealed class KeyPad : TableLayoutPanel
    {
        public KeyPad()
        {
            // Selectable and TabStop let this panel hold the focus, which a TableLayoutPanel does
            // not do by default.
            SetStyle(ControlStyles.Selectable, true);
            TabStop = true;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Focusing before the base handler makes a click on a blank part of the page take the
            // keyboard back.
            Focus();
            base.OnMouseDown(e);
        }

        // Enter and Escape are keys of the page (= and C), not of the window.
        protected override bool IsInputKey(Keys keyData) => keyData is Keys.Enter or Keys.Escape || base.IsInputKey(keyData);
    }
}
