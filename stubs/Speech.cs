// Stand-in for Windows' speech synthesis (Windows.Media.SpeechSynthesis, WinRT) and the stream's AsStreamForRead
// (System.IO.WindowsRuntimeStreamExtensions): hands on to Debian's espeak-ng, its voices and its WAV output.
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Windows.Media.SpeechSynthesis;

namespace Windows.Media.SpeechSynthesis
{
    /// <summary>Speaks with espeak-ng's voices.</summary>
    public sealed class SpeechSynthesizer : IDisposable
    {
        private static IReadOnlyList<VoiceInformation>? _voices;

        /// <summary>espeak-ng's voices (its --voices list), each also under the other languages it names.</summary>
        public static IReadOnlyList<VoiceInformation> AllVoices => _voices ??= ReadVoices();

        /// <summary>The voice for the display language, else espeak-ng's own default (English).</summary>
        public static VoiceInformation DefaultVoice =>
            Find(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName) ?? Find("en") ?? AllVoices[0];

        public VoiceInformation Voice { get; set; } = DefaultVoice;

        /// <summary>The text spoken by espeak-ng into a WAV.</summary>
        public async Task<SpeechSynthesisStream> SynthesizeTextToStreamAsync(string text)
        {
            string wav = Path.GetTempFileName();
            try
            {
                await Task.Run(() => Espeak(text, "-v", Voice.Id, "-w", wav));
                byte[] bytes = File.ReadAllBytes(wav);
                if (bytes.Length == 0) throw new InvalidOperationException("espeak-ng made no speech.");
                return new SpeechSynthesisStream(new MemoryStream(bytes));
            }
            finally { File.Delete(wav); }
        }

        public void Dispose() { }

        private static VoiceInformation? Find(string language) =>
            AllVoices.FirstOrDefault(v => v.Language.Split('-')[0].Equals(language, StringComparison.OrdinalIgnoreCase));

        /// <summary>espeak-ng's voices, the ones it prefers first, then the plainest tags ("no" before "nog").</summary>
        private static List<VoiceInformation> ReadVoices()
        {
            // Pty Language Age/Gender VoiceName File (other 5)(languages 5)
            List<(int Priority, VoiceInformation Voice)> voices = [];
            foreach (string[] c in Espeak("", "--voices").Split('\n').Skip(1).Select(l => l.Split([' '], StringSplitOptions.RemoveEmptyEntries)).Where(c => c.Length >= 5))
            {
                voices.Add((int.Parse(c[0]), new VoiceInformation(Tag(c[1]), c[4])));
                foreach (Match m in Regex.Matches(string.Join(" ", c.Skip(5)), @"\((\S+) (\d+)\)"))
                    voices.Add((int.Parse(m.Groups[2].Value), new VoiceInformation(Tag(m.Groups[1].Value), c[4])));
            }
            return voices.OrderBy(v => v.Priority).ThenBy(v => v.Voice.Language.Length).Select(v => v.Voice).ToList();
        }

        /// <summary>"en-us" as Windows writes it, "en-US".</summary>
        private static string Tag(string code) =>
            string.Join("-", code.Split('-').Select((p, i) => i == 1 && p.Length == 2 ? p.ToUpperInvariant() : p));

        /// <summary>Runs espeak-ng with the text on its input; returns what it printed.</summary>
        private static string Espeak(string text, params string[] args)
        {
            ProcessStartInfo start = new("espeak-ng", string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            using Process p = Process.Start(start)!;
            Task<string> output = p.StandardOutput.ReadToEndAsync(), error = p.StandardError.ReadToEndAsync();
            byte[] input = Encoding.UTF8.GetBytes(text);
            p.StandardInput.BaseStream.Write(input, 0, input.Length);
            p.StandardInput.Close();
            p.WaitForExit();
            if (p.ExitCode != 0) throw new InvalidOperationException("espeak-ng failed: " + error.Result.Trim());
            return output.Result;
        }
    }

    /// <summary>A voice: its language as a BCP-47 tag (e.g. "en-US", "ar").</summary>
    public sealed class VoiceInformation(string language, string id)
    {
        public string Language { get; } = language;
        /// <summary>The espeak-ng voice file (e.g. "gmw/en-US").</summary>
        public string Id { get; } = id;
    }

    /// <summary>The synthesized speech, a WAV.</summary>
    public sealed class SpeechSynthesisStream(MemoryStream wav) : IDisposable
    {
        internal MemoryStream Wav { get; } = wav;

        public void Dispose() => Wav.Dispose();
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStreamExtensions
    {
        /// <summary>The speech as a .NET stream, read from its start.</summary>
        public static Stream AsStreamForRead(this SpeechSynthesisStream stream) => stream.Wav;
    }
}
