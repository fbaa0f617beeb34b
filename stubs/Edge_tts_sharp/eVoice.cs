// Stand-in for Edge_tts_sharp's eVoice (package not served): one voice of the online
// text-to-speech service.
namespace Edge_tts_sharp.Model;

public class eVoice
{
    public string? Name { get; set; }
    public string? ShortName { get; set; }
    public string? Locale { get; set; }
}
