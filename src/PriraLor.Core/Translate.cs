using System.Text.Json;

namespace PriraLor.Core;

/// <summary>A language the translate pages offer; the pickers show its <see cref="Label"/>.</summary>
public sealed record TranslationLanguage(string Code, string Label, bool RightToLeft = false)
{
    public override string ToString() => Label;
}

/// <summary>One translation: its text, the source language (as detected when asked to detect), the target and the service that made it.</summary>
public sealed record TranslationResult(string Text, string? Source, string Target, string Provider);

/// <summary>Translation by Google Translate, or by MyMemory when Google does not answer.</summary>
public static class Translate
{
    private const int MaxLength = 5000;

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(12) };

    /// <summary>The source choice that lets the service detect the language.</summary>
    public static TranslationLanguage Detect { get; } = new("auto", "Detect language");

    /// <summary>The languages to translate from and to.</summary>
    public static IReadOnlyList<TranslationLanguage> Languages { get; } =
    [
        new("en", "English"), new("ar", "Arabic", true), new("fr", "French"), new("de", "German"),
        new("es", "Spanish"), new("it", "Italian"), new("pt", "Portuguese"), new("nl", "Dutch"),
        new("ru", "Russian"), new("uk", "Ukrainian"), new("pl", "Polish"), new("el", "Greek"),
        new("tr", "Turkish"), new("fa", "Persian", true), new("ur", "Urdu", true), new("he", "Hebrew", true),
        new("hi", "Hindi"), new("bn", "Bengali"), new("zh-CN", "Chinese (Simplified)"), new("ja", "Japanese"),
        new("ko", "Korean"), new("id", "Indonesian"), new("ms", "Malay"), new("th", "Thai"),
        new("vi", "Vietnamese"), new("tl", "Filipino"), new("sw", "Swahili"), new("sv", "Swedish"),
    ];

    /// <summary><see cref="Detect"/>, then the languages.</summary>
    public static IReadOnlyList<TranslationLanguage> Sources { get; } = [Detect, .. Languages];

    /// <summary>Said when a translation could not be made.</summary>
    public const string OfflineNote = "Translation needs an internet connection; everything else in PriraLor works offline.";

    /// <summary>The English name of a language code (also "en-GB", "iw"), or the code itself.</summary>
    public static string Name(string code)
    {
        var main = code.Split('-')[0];
        return (Sources.FirstOrDefault(l => string.Equals(l.Code, code, StringComparison.OrdinalIgnoreCase))
                ?? Languages.FirstOrDefault(l => string.Equals(l.Code.Split('-')[0], main == "iw" ? "he" : main, StringComparison.OrdinalIgnoreCase)))
            ?.Label ?? code;
    }

    /// <summary>Translates <paramref name="text"/> from <paramref name="from"/> ("auto" detects) to <paramref name="to"/>.</summary>
    /// <exception cref="ArgumentException">An empty text, or one over 5000 characters.</exception>
    /// <exception cref="HttpRequestException">Neither service translated it; the message says why, in words.</exception>
    public static async Task<TranslationResult> TranslateAsync(string text, string from, string to)
    {
        if (string.IsNullOrWhiteSpace(text)) throw new ArgumentException("Type some text first");
        if (text.Length > MaxLength) throw new ArgumentException($"That text is too long: up to {MaxLength} characters per translation");
        var q = Uri.EscapeDataString(text);
        var auto = from == Detect.Code;
        (string Provider, string Url, Func<JsonElement, (string? Text, string? Source)> Read)[] services =
        [
            ("Google Translate", $"https://translate.googleapis.com/translate_a/single?client=gtx&sl={from}&tl={to}&dt=t&q={q}", ReadGoogle),
            ("MyMemory", $"https://api.mymemory.translated.net/get?q={q}&langpair={Uri.EscapeDataString((auto ? "autodetect" : from) + "|" + to)}", ReadMyMemory),
        ];

        List<string> failures = [];
        foreach (var (provider, url, read) in services)
        {
            try
            {
                using var response = await Http.GetAsync(ServiceAddress.Of(url)).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    failures.Add($"{provider} answered with HTTP {(int)response.StatusCode}");
                    continue;
                }
                using var doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                var (translated, source) = read(doc.RootElement);
                if (translated is not null)
                    return new(translated, source ?? (auto ? null : from), to, provider);
                failures.Add($"{provider} did not translate the text");
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or IOException)
            {
                failures.Add($"{provider} could not be reached");
            }
            catch (Exception ex) when (ex is JsonException or InvalidOperationException or IndexOutOfRangeException or KeyNotFoundException)
            {
                failures.Add($"{provider} sent a reply PriraLor could not read");
            }
        }
        throw new HttpRequestException(string.Join("; ", failures));
    }

    /// <summary>Google's nested arrays: [[["translated","original",…],…],null,"detected",…].</summary>
    private static (string?, string?) ReadGoogle(JsonElement root) =>
        (string.Concat(root[0].EnumerateArray().Select(segment => segment[0].GetString())),
         root.GetArrayLength() > 2 && root[2].ValueKind == JsonValueKind.String ? root[2].GetString() : null);

    /// <summary>MyMemory's {"responseData":{"translatedText":…,"detectedLanguage"?},"responseStatus":200,…}.</summary>
    private static (string?, string?) ReadMyMemory(JsonElement root)
    {
        if (root.GetProperty("responseStatus").ToString() != "200") return (null, null);
        var data = root.GetProperty("responseData");
        return (data.GetProperty("translatedText").GetString(),
            data.TryGetProperty("detectedLanguage", out var d) && d.ValueKind == JsonValueKind.String ? d.GetString() : null);
    }
}
