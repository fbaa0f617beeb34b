/*
 * Describes one watchlist row update received over the socket: an exchange, a trading pair, a
 * spot-or-futures flag and a set of market metrics. Every metric is nullable, so a key that is
 * absent from the JSON leaves null rather than zero, and callers can tell missing data apart from
 * a real zero.
 */
using System.Text.Json.Serialization;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.ApplicationCore.Primitives.Models.Watchlist.Socket;

public class WatchlistSocketInternalMessage
{
    /// <summary>
    /// Without a string enum converter, System.Text.Json reads this value from a JSON number.
    /// </summary>
    [JsonPropertyName("exchange")]
    public CommonExchangeType Exchange { get; set; }

    /// <summary>
    /// The JSON key is trading_pair even though the property is named Symbol.
    /// </summary>
    [JsonPropertyName("trading_pair")]
    public string Symbol { get; set; }

    [JsonPropertyName("is_futures")]
    public bool IsFutures { get; set; }

    [JsonPropertyName("natr")]
    public decimal? Natr { get; set; }

    [JsonPropertyName("btc_corr")]
    public decimal? BtcCorrelation { get; set; }

    [JsonPropertyName("relative_volume")]
    public decimal? RelativeVolume { get; set; }

    [JsonPropertyName("latest_candle_volume")]
    public decimal? LatestCandleVolume { get; set; }

    [JsonPropertyName("latest_candle_price")]
    public decimal? LatestCandlePrice { get; set; }
        
    [JsonPropertyName("volume_24h")]
    public decimal? Volume24h { get; set; }

    [JsonPropertyName("avg_volume")]
    public decimal? AverageVolume { get; set; }
        
    [JsonPropertyName("change_percent_1h")]
    public decimal? ChangePercent1h { get; set; }
        
    [JsonPropertyName("change_percent_4h")]
    public decimal? ChangePercent4h { get; set; }
        
    [JsonPropertyName("change_percent_24h")]
    public decimal? ChangePercent24h { get; set; }
        
    [JsonPropertyName("volatility")]
    public decimal? Volatility { get; set; }
        
    [JsonPropertyName("volatility_expand")]
    public decimal? VolatilityExpand { get; set; }
        
    [JsonPropertyName("impulse_percent")]
    public decimal? ImpulsePercent { get; set; }

    /// <summary>
    /// Trade counts are decimal, so fractional values from the feed deserialize without error.
    /// </summary>
    [JsonPropertyName("trades_5m")]
    public decimal? Trades5m { get; set; }

    [JsonPropertyName("trades_1h")]
    public decimal? Trades1h { get; set; }

    [JsonPropertyName("trades_4h")]
    public decimal? Trades4h { get; set; }

    [JsonPropertyName("trades_24h")]
    public decimal? Trades24h { get; set; }
        
    [JsonPropertyName("volume_expand")]
    public decimal? VolumeExpand { get; set; }
}
