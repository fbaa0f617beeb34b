using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX;

/// <summary>
/// WebSocket frame envelope: a channel label and an instrument id
/// around a per-channel payload in <c>Data</c>.
/// </summary>
public sealed class TigerXWebSocketResult<T>
{
    [JsonPropertyName("channel")]
    public string Channel { get; set; } = string.Empty;

    [JsonPropertyName("instId")]
    public string InstrumentId { get; set; } = string.Empty;

    /// <summary>
    /// The payload type depends on the channel. Data stays null when the frame has no data field.
    /// </summary>
    [JsonPropertyName("data")]
    public T? Data { get; set; }
}
