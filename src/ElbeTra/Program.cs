/*
 * Starts the program through ValnovikApp with the product description and the main form, and holds
 * the shared settings store and its folder. ImportBasicNotes copies notes once from a "PriraLor
 * Basic" settings file that sits beside the data folder.
 */
using System.Text.Json;
using Valnovik.Common;

namespace ElbeTra;

internal static class Program
{
    internal static readonly ProductInfo Product = new("PriraLor Boost", "PriraLorBoost", "priralor-boost", "1.0.15", "", null, null);

    internal static readonly string[] PictureTypes = [".png", ".jpg", ".jpeg", ".bmp", ".gif", ".webp", ".tif", ".tiff"];

    internal static readonly SettingsStore<PriraLorSettings> Settings = SettingsStore<PriraLorSettings>.For(Product);

    internal static string DataFolder => Path.GetDirectoryName(Settings.FilePath)!;

    [STAThread]
    private static int Main(string[] args) => ValnovikApp.Run(Product, args, () => new MainForm(), null);

    /// <summary>Brings the notes of the basic edition over once, numbered after the notes already here.</summary>
    internal static void ImportBasicNotes(PriraLorSettings s)
    {
        if (s.ImportedBasic) return;
        // The flag is set before any reading, so a missing or unreadable file is not tried again
        // once these settings are kept.
        s.ImportedBasic = true;
        // Only IO, JSON and access errors are swallowed; notes added before such an error stay in
        // the list.
        try
        {
            string path = Path.Combine(Path.GetDirectoryName(DataFolder)!, "PriraLor Basic", "settings.json");
            if (!File.Exists(path)) return;
            using var document = JsonDocument.Parse(File.ReadAllText(path));
            if (!document.RootElement.TryGetProperty("Notes", out var notes) || notes.ValueKind != JsonValueKind.Array) return;

            // New ids continue from the highest existing one: with ids 3 and 7 present, imported
            // notes get 8, 9 and so on. Skipped blank texts use up no id.
            long id = s.Notes.Count == 0 ? 0 : s.Notes.Max(n => n.Id);
            foreach (var item in notes.EnumerateArray())
            {
                string text = item.TryGetProperty("Text", out var value) ? value.GetString() ?? "" : "";
                if (string.IsNullOrWhiteSpace(text)) continue;

                var note = new SavedNote { Id = ++id, Blocks = { SavedBlock.FromPlain(text) } };
                // A date that is missing or doesn't parse leaves the UtcNow default in place.
                if (item.TryGetProperty("Created", out var created) && created.TryGetDateTime(out var createdAt)) note.Created = createdAt;
                if (item.TryGetProperty("Updated", out var updated) && updated.TryGetDateTime(out var updatedAt)) note.Updated = updatedAt;
                s.Notes.Add(note);
            }
        }
        catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException)
        {
        }
    }
}
