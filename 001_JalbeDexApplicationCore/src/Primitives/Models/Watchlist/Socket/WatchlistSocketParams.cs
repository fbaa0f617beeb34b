/*
 * Pairs the recipient names with the watchlist payload inside a socket message's params object.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Models.Watchlist.Socket;

public class WatchlistSocketParams
{
    [JsonPropertyName("recipients")]
    public List<string> Recipients { get; set; }

    [JsonPropertyName("watchlist_params")]
    public WatchlistSocketInternalParams WatchlistSocketInternalParams { get; set; }
}
