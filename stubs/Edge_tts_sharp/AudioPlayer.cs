// Stand-in for Edge_tts_sharp's AudioPlayer (package not served): plays the MP3 audio it is given
// through NAudio; PlayAsync completes when playback ends or Stop is called.
using NAudio.Wave;

namespace Edge_tts_sharp.Utils;

public class AudioPlayer
{
    private readonly byte[] _mp3;
    private readonly object _lock = new();
    private WaveOutEvent? _output;

    public AudioPlayer(byte[] mp3)
    {
        _mp3 = mp3;
    }

    public async Task PlayAsync()
    {
        if (_mp3.Length == 0)
            return;

        var finished = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        using var reader = new Mp3FileReader(new MemoryStream(_mp3));
        using var output = new WaveOutEvent();
        output.PlaybackStopped += (_, _) => finished.TrySetResult();
        output.Init(reader);
        lock (_lock)
            _output = output;
        output.Play();
        try
        {
            await finished.Task.ConfigureAwait(false);
        }
        finally
        {
            lock (_lock)
                _output = null;
        }
    }

    public void Stop()
    {
        lock (_lock)
            _output?.Stop();
    }
}
