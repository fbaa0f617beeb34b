/*
 * JSON shape for one market subscription, with exchange and market type sent as raw integers.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Models.Watchlist.Socket;

public class MarketSubscriptionDto
{
    [JsonPropertyName("exchange")]
    public int Exchange { get; set; }

    [JsonPropertyName("market_type")]
    public int MarketType { get; set; }
}
