// Stand-in for Edge_tts_sharp's voice list (package not served): the list comes from an online
// service that can't be reached here, so no voice is offered and no speech is synthesized.
using Edge_tts_sharp.Model;

namespace Edge_tts_sharp;

public static class Edge_tts
{
    public static List<eVoice> GetVoice() => new();

    public static Task<byte[]?> SynthesizeMp3Async(string text, string voiceShortName, CancellationToken token = default) =>
        Task.FromResult<byte[]?>(null);
}
