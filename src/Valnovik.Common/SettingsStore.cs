using System.Text.Json;

namespace Valnovik.Common;

/// A product's settings, kept as JSON in <c>&lt;ApplicationData&gt;/&lt;DisplayName&gt;/settings.json</c>.
public sealed class SettingsStore<T> where T : class, new()
{
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };

    private SettingsStore(string filePath) => FilePath = filePath;

    public static SettingsStore<T> For(ProductInfo product) =>
        new(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), product.DisplayName, "settings.json"));

    public string FilePath { get; }

    /// The saved settings; fresh ones where there is no file or it cannot be read.
    public T Load()
    {
        try
        {
            return File.Exists(FilePath) ? JsonSerializer.Deserialize<T>(File.ReadAllText(FilePath), Json) ?? new T() : new T();
        }
        catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException)
        {
            return new T();
        }
    }

    /// Writes the settings through a temporary file, so a failed write leaves the last good file.
    public void Save(T settings)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        string temporary = FilePath + ".tmp";
        File.WriteAllText(temporary, JsonSerializer.Serialize(settings, Json));
        if (File.Exists(FilePath)) File.Delete(FilePath);
        File.Move(temporary, FilePath);
    }
}
