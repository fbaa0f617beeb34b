/*
 * Carries one screener notification for a trading pair on an exchange, with its volume,
 * price-change and volatility metrics, for JSON serialization with System.Text.Json. Each property
 * maps to a snake_case JSON name and passes its value through unchanged.
 */
namespace JalbeDex.ApplicationCore.Primitives.Models.Screener;

using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using System.Text.Json.Serialization;

/// <summary>
/// Screener notification model.
/// </summary>
public class ScreenerSocketNotificationInternal
{
    /// <summary>
    /// Backing fields have no validation or defaults, so a property missing from the JSON stays at
    /// zero or false, and Symbol stays null.
    /// </summary>
    private CommonExchangeType exchange;
    private string symbol;
    private bool isFutures;
    private decimal natr;
    private decimal btcCorr;
    private decimal relativeVolume;
    private decimal volume24h;
    private decimal avgVolume;
    private decimal changePercent1h;
    private decimal changePercent4h;
    private decimal changePercent24h;
    private decimal latestCandleVolume;
    private decimal volatility;
    private decimal volatilityExpand;
    private decimal impulsePercent;
    private decimal volumeExpand;

    /// <summary>
    /// With default serializer options the enum is read and written as its numeric value. The
    /// attribute sets only the JSON name.
    /// </summary>
    [JsonPropertyName("exchange")]
    public CommonExchangeType Exchange
    {
        get => exchange;
        set => exchange = value;
    }

    /// <summary>
    /// The JSON name is "trading_pair", not "symbol", so payloads must use that key.
    /// </summary>
    [JsonPropertyName("trading_pair")]
    public string Symbol
    {
        get => symbol;
        set => symbol = value;
    }

    [JsonPropertyName("is_futures")]
    public bool IsFutures
    {
        get => isFutures;
        set => isFutures = value;
    }

    [JsonPropertyName("natr")]
    public decimal Natr
    {
        get => natr;
        set => natr = value;
    }

    [JsonPropertyName("btc_corr")]
    public decimal BtcCorr
    {
        get => btcCorr;
        set => btcCorr = value;
    }

    [JsonPropertyName("relative_volume")]
    public decimal RelativeVolume
    {
        get => relativeVolume;
        set => relativeVolume = value;
    }

    [JsonPropertyName("volume_24h")]
    public decimal Volume24h
    {
        get => volume24h;
        set => volume24h = value;
    }

    [JsonPropertyName("avg_volume")]
    public decimal AvgVolume
    {
        get => avgVolume;
        set => avgVolume = value;
    }

    /// <summary>
    /// The three change-percent properties differ only by the window suffix in their JSON names.
    /// Values are stored exactly as received, with no scaling.
    /// </summary>
    [JsonPropertyName("change_percent_1h")]
    public decimal ChangePercent1h
    {
        get => changePercent1h;
        set => changePercent1h = value;
    }

    [JsonPropertyName("change_percent_4h")]
    public decimal ChangePercent4h
    {
        get => changePercent4h;
        set => changePercent4h = value;
    }

    [JsonPropertyName("change_percent_24h")]
    public decimal ChangePercent24h
    {
        get => changePercent24h;
        set => changePercent24h = value;
    }

    [JsonPropertyName("latest_candle_volume")]
    public decimal LatestCandleVolume
    {
        get => latestCandleVolume;
        set => latestCandleVolume = value;
    }

    [JsonPropertyName("volatility")]
    public decimal Volatility
    {
        get => volatility;
        set => volatility = value;
    }

    [JsonPropertyName("volatility_expand")]
    public decimal VolatilityExpand
    {
        get => volatilityExpand;
        set => volatilityExpand = value;
    }

    [JsonPropertyName("impulse_percent")]
    public decimal ImpulsePercent
    {
        get => impulsePercent;
        set => impulsePercent = value;
    }

    /// <summary>
    /// Like the other expand and impulse values, this is stored as given and not derived from the
    /// volume fields here.
    /// </summary>
    [JsonPropertyName("volume_expand")]
    public decimal VolumeExpand
    {
        get => volumeExpand;
        set => volumeExpand = value;
    }
}
