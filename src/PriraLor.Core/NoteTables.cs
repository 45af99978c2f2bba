using System.Globalization;
using System.Text;

namespace PriraLor.Core;

/// <summary>Tables in notes: recognised in pasted text, sorted, and copied for Word, Excel and PowerPoint.</summary>
public static class NoteTables
{
    /// <summary>Tab-separated text whose rows all have the same number of cells (two or more), as rows of cells; null for other text.</summary>
    public static List<List<string>>? Parse(string? text)
    {
        var rows = (text ?? "").Replace("\r\n", "\n").TrimEnd('\n').Split('\n').Select(l => l.Split('\t').ToList()).ToList();
        var width = rows[0].Count;
        return width > 1 && rows.All(r => r.Count == width) ? rows : null;
    }

    /// <summary>Rows ordered by one column: numbers by value and ahead of text, text alphabetically; ties keep their order.</summary>
    public static List<List<string>> Sort(List<List<string>> rows, int column, bool descending)
    {
        string Cell(List<string> row) => column < row.Count ? row[column] : "";
        var order = Comparer<string>.Create(Compare);
        return [.. descending ? rows.OrderByDescending(Cell, order) : rows.OrderBy(Cell, order)];
    }

    private static int Compare(string a, string b) => (Num.Parse(a), Num.Parse(b)) switch
    {
        ({ } x, { } y) => x.CompareTo(y),
        ({ }, null) => -1,
        (null, { }) => 1,
        _ => string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase),
    };

    /// <summary>The clipboard's "HTML Format": a header giving the byte offsets of the HTML and of the table in it, then the page.</summary>
    public static string HtmlClipboard(IReadOnlyList<IReadOnlyList<string>> cells, string? caption = null)
    {
        var table = new StringBuilder("<table border=\"1\" style=\"border-collapse:collapse\">");
        if (!string.IsNullOrEmpty(caption)) table.Append("<caption>").Append(Encode(caption!)).Append("</caption>");
        foreach (var row in cells)
            table.Append("<tr>").Append(string.Concat(row.Select(c => "<td>" + Encode(c) + "</td>"))).Append("</tr>");
        table.Append("</table>");

        const string header = "Version:0.9\r\nStartHTML:{0:D10}\r\nEndHTML:{1:D10}\r\nStartFragment:{2:D10}\r\nEndFragment:{3:D10}\r\n";
        const string before = "<html><head><meta charset=\"utf-8\"></head><body><!--StartFragment-->";
        const string after = "<!--EndFragment--></body></html>";
        var start = string.Format(CultureInfo.InvariantCulture, header, 0, 0, 0, 0).Length;
        var fragment = start + Encoding.UTF8.GetByteCount(before);
        var end = fragment + Encoding.UTF8.GetByteCount(table.ToString());
        return string.Format(CultureInfo.InvariantCulture, header, start, end + after.Length, fragment, end) + before + table + after;
    }

    private static string Encode(string text) => text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\r\n", "\n").Replace("\n", "<br>");
}
