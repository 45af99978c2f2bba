/*
 * Speaks text through the Windows speech synthesizer, picking the first installed voice whose
 * language begins with the requested one. The result plays through a shared SoundPlayer, so a new
 * request stops the sound still playing. A missing voice or a failure is reported in a note dialog
 * instead of being thrown.
 */
using System.Media;
using Valnovik.Common;
using Windows.Media.SpeechSynthesis;

namespace ElbeTra;

/// <summary>Reads a text aloud with a Windows voice for its language.</summary>
internal static class Speech
{
    private static SoundPlayer? _player;

    public static async Task Say(IWin32Window owner, string text, string language)
    {
        if (text.Trim().Length == 0) return;
        try
        {
            using var synthesizer = new SpeechSynthesizer();
            // Only the primary language is kept, so "en-US" looks for any voice starting with
            // "en"; a null or empty language uses the default voice.
            string lang = (language ?? "").Split('-')[0];
            var voice = lang.Length == 0 ? null : SpeechSynthesizer.AllVoices.FirstOrDefault(v => v.Language.StartsWith(lang, StringComparison.OrdinalIgnoreCase));
            if (voice != null)
            {
                synthesizer.Voice = voice;
            }
            else if (lang.Length > 0 && !SpeechSynthesizer.DefaultVoice.Language.StartsWith(lang, StringComparison.OrdinalIgnoreCase))
            {
                // The note appears only when no installed voice fits and the default voice doesn't
                // either; if the default voice does fit, it is used.
                ValnovikDialogs.Note(owner, Program.Product.DisplayName, "No voice for this language on this PC",
                    "Add one in Windows Settings ▸ Time & language ▸ Speech ▸ Add voices (or Language & region ▸ the language ▸ Speech).",
                    TaskDialogIcon.Information);
                return;
            }

            using var stream = await synthesizer.SynthesizeTextToStreamAsync(text);
            var buffer = new MemoryStream();
            await stream.AsStreamForRead().CopyToAsync(buffer);
            // The audio is copied into memory and rewound so that SoundPlayer reads it from the
            // start.
            buffer.Position = 0;
            _player?.Stop();
            _player?.Dispose();
            _player = new SoundPlayer(buffer);
            _player.Play();
        }
        catch (Exception e)
        {
            ValnovikDialogs.Note(owner, Program.Product.DisplayName, "Couldn't read that aloud", e.Message, TaskDialogIcon.Warning);
        }
    }
}
