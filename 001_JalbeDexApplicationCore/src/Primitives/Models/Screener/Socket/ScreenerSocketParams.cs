/*
 * Parameters of a screener socket message: the recipient identifiers and the nested screener
 * settings.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Models.Screener.Socket;

public class ScreenerSocketParams
{
    [JsonPropertyName("recipients")]
    public List<string> Recipients { get; set; }

    [JsonPropertyName("screener_params")]
    public ScreenerSocketInternalParams ScreenerSocketInternalParams { get; set; }
}
