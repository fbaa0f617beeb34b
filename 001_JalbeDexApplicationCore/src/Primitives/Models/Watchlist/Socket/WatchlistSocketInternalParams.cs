/*
 * Groups the watchlist row updates and the market subscriptions carried in one message's params.
 * The updates list is read from the watchlist_updates key.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Models.Watchlist.Socket;

public class WatchlistSocketInternalParams
{
    [JsonPropertyName("watchlist_updates")]
    public List<WatchlistSocketInternalMessage> SpreadsheetSocketInternalMessages { get; set; }

    [JsonPropertyName("market_subscriptions")]
    public List<MarketSubscriptionDto> MarketSubscriptions { get; set; }
}
