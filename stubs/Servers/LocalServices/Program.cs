// Stands in for the four outside services PriraLor reaches, which cannot be reached here:
// open.er-api.com (/v6/latest/{CODE}) and currency-api (/v1/currencies/{code}.json) for exchange rates,
// Google Translate (/translate_a/single) and MyMemory (/get) for translation.
// It answers in their shapes on 127.0.0.1 (PriraLor goes there when PRIRALOR_SERVICES=http://127.0.0.1:PORT).
// Rates: computed for the asked base from one table of rates against the US dollar, published at the start of
// the day the server started. Translation: the source is detected by its script (Latin by the word list), and the
// words of a small list are replaced, unknown words left as they are.
// Usage: LocalServices.exe [port, default 8787] [path prefixes to answer with 503, e.g. /translate_a]
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace LocalServices;

public sealed class Server : IDisposable
{
    /// <summary>Units per 1 US dollar.</summary>
    private static readonly Dictionary<string, decimal> PerDollar = new()
    {
        ["USD"] = 1m, ["EUR"] = 0.92m, ["GBP"] = 0.79m, ["AED"] = 3.6725m, ["SAR"] = 3.75m, ["QAR"] = 3.64m,
        ["KWD"] = 0.307m, ["BHD"] = 0.376m, ["OMR"] = 0.3845m, ["JOD"] = 0.709m, ["EGP"] = 48.5m, ["MAD"] = 9.95m,
        ["TRY"] = 32.5m, ["ILS"] = 3.7m, ["INR"] = 83.4m, ["PKR"] = 278m, ["BDT"] = 117.5m, ["LKR"] = 302m,
        ["PHP"] = 58.5m, ["IDR"] = 16300m, ["MYR"] = 4.7m, ["SGD"] = 1.35m, ["THB"] = 36.5m, ["CNY"] = 7.25m,
        ["HKD"] = 7.81m, ["JPY"] = 157m, ["KRW"] = 1380m, ["AUD"] = 1.5m, ["NZD"] = 1.63m, ["CAD"] = 1.37m,
        ["MXN"] = 18.2m, ["BRL"] = 5.4m, ["CHF"] = 0.89m, ["SEK"] = 10.6m, ["NOK"] = 10.6m, ["DKK"] = 6.87m,
        ["PLN"] = 4.0m, ["RUB"] = 88m, ["ZAR"] = 18.3m, ["NGN"] = 1480m,
    };

    private static readonly string[] WordLanguages = ["en", "ar", "fr", "de", "es"];

    /// <summary>One word per language, in the order of <see cref="WordLanguages"/>.</summary>
    private static readonly string[][] Words =
    [
        ["hello", "مرحبا", "bonjour", "hallo", "hola"], ["world", "عالم", "monde", "welt", "mundo"],
        ["good", "جيد", "bon", "gut", "bueno"], ["morning", "صباح", "matin", "morgen", "mañana"],
        ["thanks", "شكرا", "merci", "danke", "gracias"], ["yes", "نعم", "oui", "ja", "sí"],
        ["water", "ماء", "eau", "wasser", "agua"], ["house", "بيت", "maison", "haus", "casa"],
        ["book", "كتاب", "livre", "buch", "libro"], ["friend", "صديق", "ami", "freund", "amigo"],
        ["day", "يوم", "jour", "tag", "día"], ["night", "ليل", "nuit", "nacht", "noche"],
        ["cat", "قطة", "chat", "katze", "gato"], ["dog", "كلب", "chien", "hund", "perro"],
        ["love", "حب", "amour", "liebe", "amor"], ["peace", "سلام", "paix", "frieden", "paz"],
        ["city", "مدينة", "ville", "stadt", "ciudad"], ["money", "مال", "argent", "geld", "dinero"],
        ["time", "وقت", "temps", "zeit", "tiempo"], ["sun", "شمس", "soleil", "sonne", "sol"],
        ["moon", "قمر", "lune", "mond", "luna"], ["school", "مدرسة", "école", "schule", "escuela"],
        ["car", "سيارة", "voiture", "auto", "coche"], ["bread", "خبز", "pain", "brot", "pan"],
        ["welcome", "أهلا", "bienvenue", "willkommen", "bienvenido"], ["big", "كبير", "grand", "groß", "grande"],
        ["small", "صغير", "petit", "klein", "pequeño"], ["red", "أحمر", "rouge", "rot", "rojo"],
        ["blue", "أزرق", "bleu", "blau", "azul"], ["and", "و", "et", "und", "y"],
    ];

    private static readonly JsonSerializerOptions Json = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    private readonly HttpListener _listener = new();
    private readonly string[] _refused;
    private readonly DateTime _published = DateTime.UtcNow.Date;

    private Server(int port, string[] refused)
    {
        _refused = refused;
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        _listener.Start();
        _ = Task.Run(Loop);
    }

    /// <summary>Listens on 127.0.0.1:<paramref name="port"/>; paths starting with one of <paramref name="refused"/> answer 503.</summary>
    public static Server Start(int port, params string[] refused) => new(port, refused);

    public void Dispose() => _listener.Close();

    private async Task Loop()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception e) when (e is HttpListenerException or ObjectDisposedException or InvalidOperationException) { return; }
            _ = Task.Run(() => Answer(context));
        }
    }

    private void Answer(HttpListenerContext context)
    {
        var raw = context.Request.RawUrl ?? "/";
        var path = raw.Split('?')[0];
        var query = raw.Contains('?') ? raw.Substring(raw.IndexOf('?') + 1).Split('&').Select(p => p.Split(['='], 2))
            .ToDictionary(p => p[0], p => p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : "") : [];
        var (status, body) =
            _refused.Any(r => path.StartsWith(r, StringComparison.Ordinal)) ? (503, (object)new { error = "refused by this stand-in" })
            : Regex.Match(path, "^/v6/latest/([A-Za-z]+)$") is { Success: true } er ? OpenErApi(er.Groups[1].Value)
            : Regex.Match(path, "^/v1/currencies/([a-z]+)\\.json$") is { Success: true } ca ? CurrencyApi(ca.Groups[1].Value)
            : path == "/translate_a/single" ? Google(query)
            : path == "/get" ? MyMemory(query)
            : (404, new { error = "no such path" });
        var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(body, Json));
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json; charset=utf-8";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    /// <summary>Units per 1 <paramref name="base"/>, or null for a code not in the table.</summary>
    private static Dictionary<string, decimal>? RatesFor(string @base) =>
        PerDollar.TryGetValue(@base, out var b) ? PerDollar.ToDictionary(r => r.Key, r => Math.Round(r.Value / b, 10)) : null;

    private (int, object) OpenErApi(string code)
    {
        if (RatesFor(code.ToUpperInvariant()) is not { } rates) return (404, new Dictionary<string, object> { ["result"] = "error", ["error-type"] = "unsupported-code" });
        var unix = (long)(_published - new DateTime(1970, 1, 1)).TotalSeconds;
        return (200, new Dictionary<string, object>
        {
            ["result"] = "success", ["time_last_update_unix"] = unix, ["time_last_update_utc"] = _published.ToString("R"),
            ["time_next_update_unix"] = unix + 86400, ["base_code"] = code.ToUpperInvariant(), ["rates"] = rates,
        });
    }

    private (int, object) CurrencyApi(string code) =>
        RatesFor(code.ToUpperInvariant()) is { } rates
            ? (200, new Dictionary<string, object> { ["date"] = _published.ToString("yyyy-MM-dd"), [code] = rates.ToDictionary(r => r.Key.ToLowerInvariant(), r => r.Value) })
            : (404, new { error = "not found" });

    private static (int, object) Google(Dictionary<string, string> q)
    {
        var text = q.GetValueOrDefault("q", "");
        var source = q.GetValueOrDefault("sl", "auto") is "auto" ? DetectLanguage(text) : q["sl"];
        // The reply always holds a single segment with the whole replaced text in this stub,
        // unlike Google Translate, which splits longer text into one segment per sentence.
        return (200, new object?[] { new[] { new object?[] { Replace(text, source, q.GetValueOrDefault("tl", "en")), text, null, null, 10 } }, null, source });
    }

    private static (int, object) MyMemory(Dictionary<string, string> q)
    {
        var text = q.GetValueOrDefault("q", "");
        var pair = q.GetValueOrDefault("langpair", "").Split('|');
        if (pair.Length != 2 || text.Length == 0)
            return (200, new { responseData = new { translatedText = "'Q' AND 'LANGPAIR' ARE REQUIRED" }, responseDetails = "'Q' AND 'LANGPAIR' ARE REQUIRED", responseStatus = 403 });
        var auto = pair[0] == "autodetect";
        var source = auto ? DetectLanguage(text) : pair[0];
        var data = new Dictionary<string, object> { ["translatedText"] = Replace(text, source, pair[1]), ["match"] = 1 };
        if (auto) data["detectedLanguage"] = source;
        return (200, new Dictionary<string, object> { ["responseData"] = data, ["quotaFinished"] = false, ["responseDetails"] = "", ["responseStatus"] = 200 });
    }

    /// <summary>The language of the script most of the letters are in; Latin text by the word list, English when none matches.</summary>
    private static string DetectLanguage(string text)
    {
        var script = text.Where(char.IsLetter).GroupBy(c => c switch
        {
            >= '\u0600' and <= '\u06FF' or >= '\u0750' and <= '\u077F' or >= '\uFB50' and <= '\uFDFF' or >= '\uFE70' and <= '\uFEFF' => "ar",
            >= '\u0400' and <= '\u04FF' => "ru",
            >= '\u0370' and <= '\u03FF' => "el",
            >= '\u0590' and <= '\u05FF' => "he",
            >= '\u0900' and <= '\u097F' => "hi",
            >= '\u0E00' and <= '\u0E7F' => "th",
            >= '\u3040' and <= '\u30FF' => "ja",
            >= '\uAC00' and <= '\uD7AF' => "ko",
            >= '\u4E00' and <= '\u9FFF' => "zh-CN",
            _ => "latin",
        }).OrderByDescending(g => g.Count()).FirstOrDefault()?.Key ?? "en";
        if (script != "latin") return script;
        var words = Regex.Matches(text.ToLowerInvariant(), @"[\p{L}\p{M}]+").Cast<Match>().Select(m => m.Value).ToList();
        return WordLanguages.Where(l => l != "ar")
            .OrderByDescending(l => words.Count(w => Words.Any(row => row[Array.IndexOf(WordLanguages, l)] == w)))
            .First();
    }

    /// <summary>Each word of the list in <paramref name="from"/> replaced by its <paramref name="to"/> word; others unchanged.</summary>
    private static string Replace(string text, string from, string to)
    {
        int f = Array.IndexOf(WordLanguages, from.Split('-')[0]), t = Array.IndexOf(WordLanguages, to.Split('-')[0]);
        if (f < 0 || t < 0) return text;
        return Regex.Replace(text, @"[\p{L}\p{M}]+", m =>
        {
            var row = Words.FirstOrDefault(r => r[f] == m.Value.ToLowerInvariant());
            if (row is null) return m.Value;
            return char.IsUpper(m.Value[0]) ? char.ToUpperInvariant(row[t][0]) + row[t].Substring(1) : row[t];
        });
    }
}

public static class Program
{
    public static void Main(string[] args)
    {
        var port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 8787;
        using var server = Server.Start(port, args.Skip(1).ToArray());
        Console.WriteLine($"Local services on http://127.0.0.1:{port} (set PRIRALOR_SERVICES=http://127.0.0.1:{port}).");
        Thread.Sleep(Timeout.Infinite);
    }
}
