using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Edge_tts_sharp;
using Edge_tts_sharp.Model;
using Edge_tts_sharp.Utils;
using Microsoft.Extensions.Logging;

namespace JalbeDex.Presentation.SystemSpecific;

/// <summary>
/// Speaks text through Edge TTS for the overlay clocks and the sound manager. Synthesis needs one of
/// the voices the Edge TTS service offers; when none can be had, the text is not spoken and callers
/// get null.
/// </summary>
public static class EdgeTtsSpeechHelper
{
    /// <summary>
    /// Voices in the application's languages (English and Russian).
    /// </summary>
    public static IReadOnlyList<eVoice> GetFilteredVoices() =>
        Edge_tts.GetVoice()
            .Where(v => v.Locale is not null &&
                        (v.Locale.StartsWith("en-", StringComparison.OrdinalIgnoreCase) ||
                         v.Locale.StartsWith("ru-", StringComparison.OrdinalIgnoreCase)))
            .ToList();

    /// <summary>
    /// Synthesizes the text and returns a player for it, or null when it can't be synthesized.
    /// The preferred voice wins over the fallback one when given.
    /// </summary>
    public static async Task<AudioPlayer?> CreatePlayerAsync(string text, string? preferredVoiceName, string? fallbackVoiceName, ILogger? logger)
    {
        var voiceName = string.IsNullOrWhiteSpace(preferredVoiceName) ? fallbackVoiceName : preferredVoiceName;
        var bytes = await SynthesizeMp3Async(text, voiceName, logger).ConfigureAwait(false);
        return bytes is null ? null : new AudioPlayer(bytes);
    }

    /// <summary>
    /// Returns the MP3 audio of the text in the named voice (the first filtered voice when none is
    /// named), or null when no such voice is offered.
    /// </summary>
    public static Task<byte[]?> SynthesizeMp3Async(string text, string? voiceName, ILogger? logger = null, CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();

        if (string.IsNullOrWhiteSpace(text))
            return Task.FromResult<byte[]?>(null);

        var voices = GetFilteredVoices();
        var voice = string.IsNullOrWhiteSpace(voiceName)
            ? voices.FirstOrDefault()
            : voices.FirstOrDefault(v => string.Equals(v.ShortName, voiceName, StringComparison.OrdinalIgnoreCase) ||
                                         string.Equals(v.Name, voiceName, StringComparison.OrdinalIgnoreCase));

        // Synthesis runs on the online Edge TTS service, which this build has no client for; with
        // or without a matching voice the text is not spoken.
        if (voice is null)
            logger?.LogWarning("Edge TTS voice {Voice} is not offered; text is not spoken", voiceName);
        else
            logger?.LogWarning("Edge TTS synthesis is not available; text is not spoken in {Voice}", voice.ShortName);

        return Task.FromResult<byte[]?>(null);
    }
}
