/*
 * A message received over the screener websocket, holding a method, an optional status code and
 * text, and nested parameters.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Screener;
using System.Text.Json;
using System.Text.Json.Serialization;
using Websocket.Client;

namespace JalbeDex.ApplicationCore.Primitives.Models.Screener.Socket;

public class ScreenerSocketMessage
{
    [JsonPropertyName("method")]
    public ScreenerMethod Method { get; set; }

    [JsonPropertyName("status")]
    public int? StatusCode { get; set; }

    [JsonPropertyName("message")]
    public string? Message { get; set; }

    [JsonPropertyName("params")]
    public ScreenerSocketParams? ScreenerSocketParams { get; set; }

    /// <summary>
    /// Returns null when the frame has no text, for example a binary frame. Otherwise the text is
    /// deserialized. Malformed JSON makes the serializer throw a JsonException, and a JSON literal
    /// null yields null.
    /// </summary>
    public static ScreenerSocketMessage? FromResponseMessage(ResponseMessage responseMessage)
    {
        if (responseMessage.Text == null)
            return null;

        return JsonSerializer.Deserialize<ScreenerSocketMessage>(responseMessage.Text);
    }
}
