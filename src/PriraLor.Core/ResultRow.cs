namespace PriraLor.Core;

/// <summary>One row of a calculator's answer: what it is, its figure, an optional line under it,
/// how much it weighs on the page and the tone it is shown in.</summary>
public sealed class ResultRow(string label, string value, string? summary = null,
    ResultRow.Weights weight = ResultRow.Weights.Primary, ResultRow.Tones tone = ResultRow.Tones.Neutral)
{
    public enum Weights { Headline, Primary, Detail }

    public enum Tones { Neutral, Positive, Negative, Muted, Up, Down }

    public string Label { get; } = label;
    public string Value { get; } = value;
    public string? SummaryText { get; } = summary;
    public Weights Weight { get; } = weight;
    public Tones Tone { get; } = tone;

    /// <summary>The row as one line of text, for copying.</summary>
    public string PlainText => $"{Label}: {Value}" + (string.IsNullOrEmpty(SummaryText) ? "" : $" ({SummaryText})");

    /// <summary>A row whose tone follows the sign of <paramref name="amount"/>.</summary>
    public static ResultRow Signed(string label, string value, Dec amount, string? summary = null, Weights weight = Weights.Primary) =>
        new(label, value, summary, weight, amount.Sign > 0 ? Tones.Positive : amount.Sign < 0 ? Tones.Negative : Tones.Neutral);

    /// <summary>The rows as text, a line each, for the history.</summary>
    public static string Summary(IEnumerable<ResultRow> rows) => string.Join(Environment.NewLine, rows.Select(r => r.PlainText));
}
