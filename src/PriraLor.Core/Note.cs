namespace PriraLor.Core;

/// <summary>A note as plain text: its blocks top to bottom (a table as tab-separated rows), titled by its first line.</summary>
public sealed class Note
{
    public List<string> Blocks { get; set; } = [];

    /// <summary>The first line with text on it; "New note" while there is none.</summary>
    public string Title => Lines.FirstOrDefault() ?? "New note";

    /// <summary>The lines after the title.</summary>
    public string Body => string.Join("\n", Lines.Skip(1));

    private IEnumerable<string> Lines =>
        Blocks.SelectMany(b => b.Split('\n')).Select(l => l.Replace('\t', ' ').Trim()).Where(l => l.Length > 0);
}
