/*
 * Defines the main window's percent tools as a static table, plus shared fonts and a map from file
 * extensions to web content types. Each tool pairs labelled input fields and their defaults with
 * optional mode choices and a Compute delegate. The delegate gets the field strings in declaration
 * order and the chosen mode index. It parses what it needs and hands the values to PercentMath for
 * result rows, or returns null when a required input is missing or unparsable.
 */
using System.Drawing;
using PriraLor.Core;

namespace ElbeTra;

/// <summary>The app's main window and its tool screens. The tools reuse the logic in PriraLor.Core.</summary>
internal sealed partial class MainForm : Form
{
    static readonly Font Big = new("Segoe UI", 26, FontStyle.Regular);
    static readonly Font Mid = new("Segoe UI", 12);
    static readonly Font BoldFont = new("Segoe UI", 9.75f, FontStyle.Bold);

    /// <summary>
    /// Each lambda reads f by field position and treats c as the position in Choices, so reordering
    /// either array means updating its lambda. Tools with null Choices ignore c.
    /// </summary>
    static readonly PercentTool[] PercentTools =
    [
        new("Percent Lab", "Two numbers, every relationship between them.",
            [("A", "50"), ("B", "75")], null,
            (f, _) => N(f[0]) is { } a && N(f[1]) is { } b ? new PercentMath.Relationship(a, b).Rows : null),
        new("Increase / Decrease", "A value moved up or down by a percentage, and back.",
            [("Value", "1200"), ("Percent", "15")], null,
            (f, _) => N(f[0]) is { } a && N(f[1]) is { } p ? PercentMath.Change(a, p).Rows : null),
        new("Discount", "One discount, or several stacked (20, 10 means 20% off, then 10% off the rest).",
            [("Price", "250"), ("Discounts %", "20, 10")], null,
            (f, _) => N(f[0]) is not { } p || List(f[1]) is not [_, ..] ds ? null : PercentMath.Discount(p, ds).Rows),
        new("Tax / VAT", "Add tax to a price, or back it out of a total that already includes it.",
            [("Amount", "100"), ("Rate %", "5")], ["Amount is before tax (add it)", "Amount includes tax (back it out)"],
            (f, c) => N(f[0]) is not { } a || N(f[1]) is not { } r ? null
                : c == 0 ? PercentMath.TaxFromNet(a, r).Rows : PercentMath.TaxFromGross(a, r)?.Rows),
        new("Solve", "Fill in any two of percent, value and result: P% of V = R.",
            [("Percent (P)", "15"), ("Value (V)", "200"), ("Result (R)", "")],
            ["Find the result", "Find the percent", "Find the value"],
            (f, c) =>
            {
                // Any index past 1 falls to Value, so the last choice doubles as the default.
                var which = c switch { 0 => PercentMath.SolveTarget.Result, 1 => PercentMath.SolveTarget.Percent, _ => PercentMath.SolveTarget.Value };
                // All three fields are parsed and passed, even the one being solved for. A null
                // answer yields no rows.
                if (PercentMath.Solve(which, N(f[0]), N(f[1]), N(f[2])) is not { } x) return null;
                // Labels use the raw field text, so choice 0 with fields "15" and "200" reads "15%
                // of 200".
                var label = c switch { 0 => $"{f[0]}% of {f[1]}", 1 => $"{f[2]} is this much of {f[1]}", _ => $"{f[2]} is {f[0]}% of" };
                // The answer is formatted as a percent only when the percent is solved for.
                return [new ResultRow(label, c == 1 ? Num.Percent(x) : Num.String(x, 6), null, ResultRow.Weights.Headline)];
            }),
        new("Tip & Split", "A tip on the bill, split between any number of people.",
            [("Bill", "87.45"), ("Tip %", "15"), ("People", "3")],
            [.. Enum.GetValues<PercentMath.SplitRounding>().Select(r => PercentMath.Title(r))],
            (f, c) => N(f[0]) is not { } a || N(f[1]) is not { } t || !int.TryParse(f[2].Trim(), out var p) ? null
                : PercentMath.Tip(a, t, p, (PercentMath.SplitRounding)c).Rows),
        new("Margin & Markup", "Margin and markup from a cost and a price; or the price that hits a target.",
            [("Cost", "60"), ("Selling price", "100"), ("Target %", "40")],
            ["From cost and price", "Price for a target margin", "Price for a target markup"],
            (f, c) =>
            {
                // Cost is required in every mode.
                if (N(f[0]) is not { } cost) return null;
                // Mode 0 uses cost and selling price only, and ignores the target field.
                if (c == 0) return N(f[1]) is not { } s ? null : PercentMath.Margin(cost, s).Rows;
                // Modes 1 and 2 use the target and ignore the selling price field.
                if (N(f[2]) is not { } p) return null;
                // A null price still produces a dash row with a note, not null, so the screen
                // shows why no price exists.
                if ((c == 1 ? PercentMath.PriceForMargin(cost, p) : PercentMath.PriceForMarkup(cost, p)) is not { } price)
                    return [new ResultRow("Selling price", "—", "a 100% margin has no price", ResultRow.Weights.Headline)];
                // The computed price leads as a headline, followed by the full margin breakdown
                // for cost and that price.
                return new[] { new ResultRow("Selling price", Num.Money(price), c == 1 ? $"for a {Num.Percent(p)} margin" : $"for a {Num.Percent(p)} markup",
                    ResultRow.Weights.Headline) }.Concat(PercentMath.Margin(cost, price).Rows).ToList();
            }),
        new("Growth", "Compound growth rate, total change and doubling time; or a chain of changes.",
            [("Start", "100"), ("End", "200"), ("Periods", "5"), ("Steps %", "10, -10")], ["Between two values", "A chain of changes (steps)"],
            (f, c) => c == 0
                ? N(f[0]) is { } a && N(f[1]) is { } b && N(f[2]) is { } n ? PercentMath.Growth(a, b, n).Rows : null
                : N(f[0]) is { } s && List(f[3]) is [_, ..] ds ? PercentMath.Compound(s, ds).Rows : null),
        new("Tolerance", "A measured value against an expected one, with percent error and pass or fail.",
            [("Expected", "100"), ("Measured", "98"), ("Tolerance ±%", "5")], null,
            (f, _) => N(f[0]) is { } e && N(f[1]) is { } m ? PercentMath.Tolerance(e, m, N(f[2])).Rows : null),
    ];

    /// <summary>
    /// Lookups ignore case, so ".HTML" and ".html" map to the same type.
    /// </summary>
    static readonly Dictionary<string, string> WebTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        [".html"] = "text/html; charset=utf-8", [".js"] = "text/javascript; charset=utf-8", [".mjs"] = "text/javascript; charset=utf-8",
        [".css"] = "text/css; charset=utf-8", [".woff"] = "font/woff", [".wasm"] = "application/wasm",
        [".txt"] = "text/plain; charset=utf-8", [".svg"] = "image/svg+xml", [".onnx"] = "application/octet-stream",
    };

    /// <summary>
    /// Compute returns null when inputs are incomplete. Otherwise it returns the rows to display.
    /// </summary>
    sealed record PercentTool(string Title, string Hint, (string Label, string Default)[] Fields, string[]? Choices,
        Func<string[], int, IReadOnlyList<ResultRow>?> Compute);
}
