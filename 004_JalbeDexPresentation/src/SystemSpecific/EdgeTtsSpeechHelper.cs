using Edge_tts_sharp;
using Edge_tts_sharp.Model;
using Edge_tts_sharp.Utils;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalbeDex.Presentation.SystemSpecific
{
    /// <summary>
    /// Speaks text through Edge TTS: the caller's voice wins over the configured one.
    /// </summary>
    internal static class EdgeTtsSpeechHelper
    {
        /// <summary>
        /// Drops voices with a blank ShortName, because SynthesizeMp3Async returns null for a blank
        /// voice.
        /// </summary>
        public static IReadOnlyList<eVoice> GetFilteredVoices() =>
            Edge_tts.GetVoice().Where(v => !string.IsNullOrWhiteSpace(v.ShortName)).ToList();

        public static async Task<byte[]?> SynthesizeMp3Async(string text, string? voice, ILogger? logger = null, CancellationToken token = default)
        {
            // Blank text or a blank voice returns null without calling the service.
            if (string.IsNullOrWhiteSpace(text) || string.IsNullOrWhiteSpace(voice))
            {
                return null;
            }

            try
            {
                return await Edge_tts.SynthesizeMp3Async(text, voice, token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is passed on to the caller. Every other failure is logged and
                // becomes null.
                throw;
            }
            catch (Exception ex)
            {
                logger?.LogWarning(ex, "Edge TTS synthesis failed for voice {Voice}", voice);
                return null;
            }
        }

        public static async Task<AudioPlayer?> CreatePlayerAsync(string text, string? preferredVoiceName, string? defaultVoiceName, ILogger? logger)
        {
            // Falls back to the default voice only when the preferred name is null.
            var bytes = await SynthesizeMp3Async(text, preferredVoiceName ?? defaultVoiceName, logger).ConfigureAwait(false);
            // An empty result yields no player, the same as a failed synthesis.
            return bytes is { Length: > 0 } ? new AudioPlayer(bytes) : null;
        }
    }
}
