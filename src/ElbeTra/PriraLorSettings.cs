/*
 * Holds the program's saved state: window size, last choices, and lists of notes, history entries
 * and holidays, along with the shapes of those entries. A note is made of blocks, each either rich
 * text or a table, and both SavedNote and SavedBlock can reduce themselves to plain text.
 */
using PriraLor.Core;

namespace ElbeTra;

internal sealed class PriraLorSettings
{
    public bool ImportedBasic { get; set; }
    public int Tab { get; set; }
    public bool IncludeEnd { get; set; }
    public int PercentTool { get; set; }
    public List<SavedNote> Notes { get; set; } = [];
    public List<SavedHistory> History { get; set; } = [];
    public List<SavedHoliday> Holidays { get; set; } = [];
    public Dictionary<string, string> Teller { get; set; } = [];
    public int Width { get; set; } = 1000;
    public int Height { get; set; } = 680;
    public string Weekend { get; set; } = "sat-sun";
    public string UnitKind { get; set; } = "length";
    public string CurrencyFrom { get; set; } = "USD";
    public string CurrencyTo { get; set; } = "AED";
    public string TranslateFrom { get; set; } = "auto";
    public string TranslateTo { get; set; } = "ar";
    public string CalendarScope { get; set; } = "Month";
}

internal sealed class SavedNote
{
    public long Id { get; set; }
    public DateTime? Trashed { get; set; }

    public Note Plain
    {
        get
        {
            var blocks = Blocks.Select(b => b.PlainText).ToList();
            // A note without blocks still yields one empty block, so the Note never has zero
            // blocks.
            return new Note { Blocks = blocks.Count > 0 ? blocks : new List<string> { "" } };
        }
    }

    /// <summary>
    /// A note with no blocks counts as empty, since All is true over an empty list, but any
    /// attachment makes it non-empty.
    /// </summary>
    public bool IsEmpty => Blocks.All(b => string.IsNullOrWhiteSpace(b.PlainText)) && Attachments.Count == 0;

    public List<SavedBlock> Blocks { get; set; } = [];
    public List<string> Attachments { get; set; } = [];
    public DateTime Created { get; set; } = DateTime.UtcNow;
    public DateTime Updated { get; set; } = DateTime.UtcNow;
}

internal sealed class SavedBlock
{
    public static SavedBlock FromPlain(string text) => new() { Plain = text };

    /// <summary>
    /// A table joins its cells with tabs and its rows with newlines, so rows [a, b] and [c] give a,
    /// tab, b, newline, c. Any other kind returns Plain.
    /// </summary>
    public string PlainText => Kind == "table" ? string.Join("\n", Cells.Select(r => string.Join("\t", r))) : Plain;

    public string Kind { get; set; } = "text";
    public string Rtf { get; set; } = "";
    public string Plain { get; set; } = "";
    public List<List<string>> Cells { get; set; } = [];
}

internal sealed class SavedHistory
{
    public bool Pinned { get; set; }
    public string Expression { get; set; } = "";
    public string Result { get; set; } = "";
    public string Module { get; set; } = "Calculator";
    public DateTime When { get; set; } = DateTime.UtcNow;
}

internal sealed class SavedHoliday
{
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
}
