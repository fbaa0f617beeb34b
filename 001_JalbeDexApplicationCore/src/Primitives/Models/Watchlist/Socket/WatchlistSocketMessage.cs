/*
 * Top-level envelope of a watchlist socket message: a method, an optional status and text, and
 * nested params.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using JalbeDex.ApplicationCore.Primitives.Enums.Spreadsheet;
using Websocket.Client;

namespace JalbeDex.ApplicationCore.Primitives.Models.Watchlist.Socket;

public class WatchlistSocketMessage
{
    [JsonPropertyName("method")]
    public SpreadsheetMethod Method { get; set; }

    [JsonPropertyName("status")]
    public int? StatusCode { get; set; }

    [JsonPropertyName("message")]
    public string? Message { get; set; }

    [JsonPropertyName("params")]
    public WatchlistSocketParams? SpreadsheetSocketParams { get; set; }

    /// <summary>
    /// Returns null for frames with no text, such as binary ones. Malformed JSON makes the
    /// deserializer throw, and a literal JSON null also yields null.
    /// </summary>
    public static WatchlistSocketMessage? FromResponseMessage(ResponseMessage responseMessage)
    {
        if (responseMessage.Text is null)
            return null;
        return JsonSerializer.Deserialize<WatchlistSocketMessage>(responseMessage.Text);
    }
}
