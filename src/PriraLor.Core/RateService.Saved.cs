using System.Text.Json;

namespace PriraLor.Core;

public sealed partial class RateService
{
    /// <summary>The table for <paramref name="code"/>: the one in memory, else the one saved in the
    /// service's folder. When there is neither, a kept table that has a rate for the code, as a table
    /// converts any pair it holds; null when there is none.</summary>
    public RateTable? Cached(string code)
    {
        if (Normalise(code) is not { } key) return null;
        if (Own(key) is { } own) return own;
        IEnumerable<string> files = Directory.Exists(_folder) ? Directory.EnumerateFiles(_folder, "rates-*.json") : [];
        // The memory values are copied first because Own adds to the same dictionary while the
        // concatenation is still being enumerated.
        return _memory.Values.ToList()
            .Concat(files.Select(file => Own(Path.GetFileNameWithoutExtension(file)["rates-".Length..])))
            .FirstOrDefault(table => table?.Rate(key) is not null);
    }

    // The table whose base is the code: the one in memory, else the one saved in the folder.
    private RateTable? Own(string key)
    {
        if (_memory.TryGetValue(key, out RateTable? table)) return table;
        string path = SavedPath(key);
        if (!File.Exists(path)) return null;
        Saved? saved;
        try
        {
            saved = JsonSerializer.Deserialize<Saved>(File.ReadAllText(path));
        }
        catch (JsonException)
        {
            // A saved file that is not valid JSON counts as no saved table.
            return null;
        }
        if (saved is null) return null;
        Dictionary<string, Dec> rates = new(StringComparer.Ordinal);
        // A rate whose text no longer parses is dropped; the rest of the table still loads.
        foreach (var (currency, text) in saved.Rates)
            if (Dec.FromString(text) is { } rate) rates[currency] = rate;
        table = new RateTable(saved.Base, rates, saved.FetchedAt, saved.UpdatedAt, saved.Source);
        // Kept in memory so later lookups for this code skip the file.
        _memory[key] = table;
        return table;
    }

    /// <summary>Keeps <paramref name="table"/> in memory and saves it in the service's folder.</summary>
    public void Remember(RateTable table)
    {
        // Keyed by the table's own base, the same code its file is named by.
        _memory[table.Base] = table;
        Directory.CreateDirectory(_folder);
        Saved saved = new()
        {
            Base = table.Base,
            FetchedAt = table.FetchedAt,
            UpdatedAt = table.UpdatedAt,
            Rates = table.Rates.ToDictionary(r => r.Key, r => r.Value.ToString()),
            Source = table.Source,
        };
        File.WriteAllText(SavedPath(table.Base), JsonSerializer.Serialize(saved));
    }

    private string SavedPath(string code) => Path.Combine(_folder, $"rates-{code}.json");
}
