/*
 * Checks the note helpers in the core library. Tab-separated text becomes rows only when every row
 * has the same width. Sorting puts numbers by value ahead of text. A line's direction follows its
 * first directional letter. The HTML clipboard text carries offsets measured in UTF-8 bytes.
 */
using System.Text;
using PriraLor.Core;

namespace PriraLor.Tests;

public class NotesCoreTests
{
    [Fact]
    public void ParseTakesTabSeparatedRowsOfOneWidth()
    {
        // A trailing line break after the last row adds no empty row, and CRLF ends a row just as
        // LF does.
        Assert.Equal("a,b|1,2", Flat(NoteTables.Parse("a\tb\r\n1\t2\r\n")));
        Assert.Equal("a,b", Flat(NoteTables.Parse("a\tb")));
        // Lines without a tab, or rows of two and three cells, are not a table, so Parse returns
        // null.
        Assert.Null(NoteTables.Parse("one line\nanother"));
        Assert.Null(NoteTables.Parse("a\tb\n1\t2\t3"));
    }

    [Fact]
    public void SortOrdersNumbersByValueAndTextAlphabetically()
    {
        List<List<string>> rows = [["10"], ["pear"], ["9"], ["$1,200"], ["Apple"]];
        // $1,200 sorts as 1200, after 10, and text compares regardless of case, so Apple precedes
        // pear; descending reverses the whole order.
        Assert.Equal(["9", "10", "$1,200", "Apple", "pear"], NoteTables.Sort(rows, 0, false).Select(r => r[0]));
        Assert.Equal(["pear", "Apple", "$1,200", "10", "9"], NoteTables.Sort(rows, 0, true).Select(r => r[0]));
    }

    [Fact]
    public void RightToLeftFollowsTheFirstLetterWithADirection()
    {
        // Digits and spaces carry no direction, so the first letter that has one decides: the
        // Arabic word in the first line, the English word in the second.
        Assert.True(NoteText.IsRightToLeft("12 مرحبا hello"));
        Assert.False(NoteText.IsRightToLeft("hello مرحبا"));
    }

    [Fact]
    public void HtmlClipboardOffsetsCountBytes()
    {
        var html = NoteTables.HtmlClipboard([["<5>", "١٢"], ["a\nb", ""]], "جدول");
        var bytes = Encoding.UTF8.GetBytes(html);
        // At finds the first header line starting with the key and a colon and parses the rest of
        // it as an int.
        int At(string key) => int.Parse(html.Split('\n').First(l => l.StartsWith(key + ":")).Substring(key.Length + 1));
        string Span(int from, int to) => Encoding.UTF8.GetString(bytes, from, to - from);

        Assert.StartsWith("<html>", Span(At("StartHTML"), At("EndHTML")));
        Assert.EndsWith("</html>", Span(At("StartHTML"), At("EndHTML")));
        // EndHTML equalling the byte length shows that the offsets count UTF-8 bytes, which the
        // Arabic caption and digits make differ from a character count.
        Assert.Equal(bytes.Length, At("EndHTML"));
        var table = Span(At("StartFragment"), At("EndFragment"));
        Assert.StartsWith("<table", table);
        Assert.EndsWith("</table>", table);
        Assert.Contains("<caption>جدول</caption>", table);
        Assert.Contains("<td>&lt;5&gt;</td>", table);
        Assert.Contains("<td>a<br>b</td>", table);
    }

    private static string Flat(List<List<string>>? rows) => string.Join("|", rows!.Select(r => string.Join(",", r)));
}
