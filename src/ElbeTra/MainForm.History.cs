using Valnovik.Common;

namespace ElbeTra;

internal sealed partial class MainForm
{
    private static readonly Font Small = Theme.Ui(8.25f);

    private TextBox _historySearch;
    private ListBox _history;

    /// <summary>The saved lines the history list shows, in its order.</summary>
    private List<SavedHistory> _shown = [];

    /// <summary>The row picked: the selected one, which a right-click first moves to the row under the pointer
    /// (so the menu acts on that row, whatever the pointer is over when an item is clicked).</summary>
    private SavedHistory? Picked() => _history.SelectedIndex is var index and >= 0 && index < _shown.Count ? _shown[index] : null;

    /// <summary>Lists the saved history that matches the search (in the expression, result or module): pinned first, newest first.</summary>
    private void RefreshHistory()
    {
        var was = Picked();
        var search = _historySearch.Text.Trim();
        _shown = [.. _s.History
            .Where(h => search.Length == 0 || new[] { h.Expression, h.Result, h.Module }.Any(t => t.Contains(search, StringComparison.CurrentCultureIgnoreCase)))
            .OrderByDescending(h => h.Pinned).ThenByDescending(h => h.When)];
        _history.BeginUpdate();
        _history.Items.Clear();
        foreach (var h in _shown) _history.Items.Add($"{h.Expression} = {h.Result}");
        _history.SelectedIndex = was is null ? -1 : _shown.IndexOf(was);
        _history.EndUpdate();
    }

    /// <summary>A history row of 46 pixels: the expression with its module and time above, the result under it.</summary>
    private void DrawHistory(object? sender, DrawItemEventArgs e)
    {
        if (e.Index < 0 || e.Index >= _shown.Count) return;
        var h = _shown[e.Index];
        e.DrawBackground();
        bool selected = (e.State & DrawItemState.Selected) != 0;
        var subtle = selected ? SystemColors.HighlightText : ValnovikTheme.SubtleText;
        const TextFormatFlags line = TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;
        var top = new Rectangle(e.Bounds.X + 6, e.Bounds.Y + 3, e.Bounds.Width - 12, 16);
        var when = $"{h.Module} · {h.When.ToLocalTime():d MMM yyyy HH:mm}";
        int whenWidth = TextRenderer.MeasureText(when, Small).Width;
        TextRenderer.DrawText(e.Graphics, when, Small, top, subtle, line | TextFormatFlags.Right);
        TextRenderer.DrawText(e.Graphics, (h.Pinned ? "📌 " : "") + h.Expression, Small, top with { Width = top.Width - whenWidth - 8 }, subtle, line);
        TextRenderer.DrawText(e.Graphics, h.Result, e.Font ?? Mid, new Rectangle(top.X, top.Bottom + 2, top.Width, e.Bounds.Bottom - top.Bottom - 2),
            selected ? SystemColors.HighlightText : SystemColors.WindowText, line);
        e.DrawFocusRectangle();
    }

    /// <summary>Keeps a finished calculation or result in the history (saved with the settings) and lists it.</summary>
    private void AddHistory(string module, string expression, string result)
    {
        _s.History.Add(new SavedHistory { Module = module, Expression = expression, Result = result });
        if (_history is not null) RefreshHistory();
        Save();
    }
}
