/*
 * Describes one tradable pair on an exchange: its assets, trading status, lot, notional and price
 * filters, leverage, live market figures, fee and watchlist group. It also offers a static default
 * instance for when no pair is known. The display symbol, quote precision, venue symbol and
 * aggregated key are computed on first read and cached in nullable fields. They therefore keep the
 * inputs seen at that moment and are not rebuilt if those inputs change later. Leverage, max
 * leverage, market price, 24h volume and change, and watchlist group go through the base class's
 * SetProperty, while the other setters assign their field directly.
 */
using System.Diagnostics.CodeAnalysis;
using SystemTextJsonIgnore = System.Text.Json.Serialization.JsonIgnoreAttribute;
using Newtonsoft.Json;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Primitives.Types.Trade;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings.TigerXMap;

namespace JalbeDex.ApplicationCore.Primitives.Models.Chart;

public class CurrencyPair : CurrencyPairBase
{
    #region Fields

    CommonSymbolStatus _status;

    string? _displaySymbol;

    /// <summary>
    /// Readonly, so the only writers are the init accessors of QuoteAsset and BaseAsset, which
    /// lowercase the value first.
    /// </summary>
    private readonly string _quoteAsset;
    private readonly string _baseAsset;

    private string _transliteration = string.Empty;

    decimal _contractMultiplier = decimal.One;
    decimal _minNotional;
    decimal _minLotFilter;
    decimal _maxLotFilter;
    decimal _marketMinLotFilter;
    decimal _marketMaxLotFilter;
    private readonly int _lotQuantityPrecision;
    private int? _quoteQuantityPrecision;
    [JsonIgnore]
    [SystemTextJsonIgnore]
    private int? _pricePrecision;
    int _leverage = 1;
    int _maxLeverage = 125;
    decimal _tickSize;
    decimal? _lotQuantityStep;
    decimal _marketPrice;
    decimal? _futuresMarkPrice;
    decimal? _futuresIndexPrice;
    decimal _volume24H;
    decimal _change24H;

    private readonly Fee _fee;

    private string? _tigerXSymbol;
    WatchlistGroupType _watchlistGroup;
    ScreenerMetrics? _screenerMetrics;
    [JsonIgnore]
    [SystemTextJsonIgnore]
    private AggregatedCurrencyPairKey? _aggregatedCurrencyPairKey;

    [SystemTextJsonIgnore]
    public required CommonSymbolStatus Status
    {
        get => _status;
        set => _status = value;
    }

    [SystemTextJsonIgnore]
    public bool IsTrading => Status == CommonSymbolStatus.Trading;

    [SystemTextJsonIgnore]
    [JsonIgnore]
    public string DisplaySymbol
    {
        // Built lazily from the lowercased assets and then uppercased, e.g. base "btc" and quote
        // "usdt" give "BTCUSDT". The setter stores blank input as null, so the next read rebuilds
        // it from the assets.
        get => _displaySymbol ??= ConstructDisplaySymbol(BaseAsset, QuoteAsset);
        set => _displaySymbol = string.IsNullOrWhiteSpace(value) ? null : value.ToUpperInvariant();
    }

    [MemberNotNull(nameof(_quoteAsset))]
    public required string QuoteAsset
    {
        get => _quoteAsset;

        // Stored lowercased, so code reading QuoteAsset or BaseAsset sees one casing whatever
        // casing the source sent.
        init => _quoteAsset = value.ToLower();
    }

    [MemberNotNull(nameof(_baseAsset))]
    public required string BaseAsset
    {
        get => _baseAsset;

        init => _baseAsset = value.ToLower();
    }

    [JsonIgnore]
    [SystemTextJsonIgnore]
    public string Transliteration
    {
        get => _transliteration;
        set => _transliteration = value;
    }

    [JsonIgnore]
    [SystemTextJsonIgnore]
    public decimal ContractMultiplier
    {
        get => _contractMultiplier;
        set => _contractMultiplier = value;
    }

    [JsonIgnore]
    [SystemTextJsonIgnore]
    public decimal MinNotional
    {
        get => _minNotional;
        set => _minNotional = value;
    }

    [JsonIgnore]
    [SystemTextJsonIgnore]
    public decimal MinLotFilter
    {
        get => _minLotFilter;
        set => _minLotFilter = value;
    }

    [JsonIgnore]
    [SystemTextJsonIgnore]
    public decimal MaxLotFilter
    {
        get => _maxLotFilter;
        set => _maxLotFilter = value;
    }

    [JsonIgnore]
    [SystemTextJsonIgnore]
    public decimal MarketMinLotFilter
    {
        get => _marketMinLotFilter;
        set => _marketMinLotFilter = value;
    }

    [JsonIgnore]
    [SystemTextJsonIgnore]
    public decimal MarketMaxLotFilter
    {
        get => _marketMaxLotFilter;
        set => _marketMaxLotFilter = value;
    }

    /// <summary>
    /// Gets or initializes the decimal precision of the lot quantity.
    /// </summary>
    [JsonIgnore]
    [SystemTextJsonIgnore]
    public int LotQuantityPrecision
    {
        get => _lotQuantityPrecision;
        init => _lotQuantityPrecision = value;
    }

    /// <summary>
    /// Gets or initializes the number of decimal places for the quote quantity of the currency pair.
    /// </summary>
    /// <remarks>
    /// If not explicitly set, the precision is calculated based on the least significant nonzero digit in the MinNotional value.
    /// </remarks>
    [JsonIgnore]
    [SystemTextJsonIgnore]
    public int? QuoteQuantityPrecision
    {
        // Cached on first read, so a MinNotional set afterwards does not change a value already
        // computed. A value given at init skips the calculation entirely.
        get => _quoteQuantityPrecision ??= TradeUtilities.GetEffectiveDecimalPlaces(MinNotional);
        init => _quoteQuantityPrecision = value;
    }

    [JsonIgnore]
    [SystemTextJsonIgnore]
    public int PricePrecision => _pricePrecision ?? TradeUtilities.GetDecimalPlaces(TickSize);

    [JsonIgnore]
    [SystemTextJsonIgnore]
    public int Leverage
    {
        get => _leverage;
        set => SetProperty(ref _leverage, value);
    }

    [JsonIgnore]
    [SystemTextJsonIgnore]
    public int MaxLeverage
    {
        get => _maxLeverage;
        set => SetProperty(ref _maxLeverage, value);
    }

    [JsonIgnore]
    [SystemTextJsonIgnore]
    public decimal TickSize
    {
        get => _tickSize;
        set => _tickSize = value;
    }

    [JsonIgnore]
    [SystemTextJsonIgnore]
    public decimal? LotQuantityStep
    {
        get => _lotQuantityStep;
        set => _lotQuantityStep = value;
    }

    [JsonIgnore]
    [SystemTextJsonIgnore]
    public decimal MarketPrice
    {
        get => _marketPrice;
        set => SetProperty(ref _marketPrice, value);
    }

    [JsonIgnore]
    [SystemTextJsonIgnore]
    public decimal? FuturesMarkPrice
    {
        get => _futuresMarkPrice;
        set => _futuresMarkPrice = value;
    }

    [JsonIgnore]
    [SystemTextJsonIgnore]
    public decimal? FuturesIndexPrice
    {
        get => _futuresIndexPrice;
        set => _futuresIndexPrice = value;
    }

    [JsonIgnore]
    [SystemTextJsonIgnore]
    public decimal Volume24H
    {
        get => _volume24H;
        set => SetProperty(ref _volume24H, value);
    }

    [JsonIgnore]
    [SystemTextJsonIgnore]
    public decimal Change24H
    {
        get => _change24H;
        set => SetProperty(ref _change24H, value);
    }

    public Fee Fee
    {
        get => _fee;
        init => _fee = value;
    }


    /// <summary>
    /// Mapped by TigerXTradeMapper from this pair's state at first read, then cached for all later
    /// reads.
    /// </summary>
    public string TigerXSymbol => _tigerXSymbol ??= TigerXTradeMapper.GetTigerXSymbol(this);

    [JsonIgnore]
    [SystemTextJsonIgnore]
    public WatchlistGroupType WatchlistGroup
    {
        get => _watchlistGroup;
        set => SetProperty(ref _watchlistGroup, value);
    }

    [JsonIgnore]
    [SystemTextJsonIgnore]
    public ScreenerMetrics? ScreenerMetrics
    {
        get => _screenerMetrics;
        set => _screenerMetrics = value;
    }

    [JsonIgnore]
    [SystemTextJsonIgnore]
    public AggregatedCurrencyPairKey ToAggregatedCurrencyPairKey => _aggregatedCurrencyPairKey ??= new AggregatedCurrencyPairKey(
        DisplaySymbol.ToLowerInvariant(),
        MarketType,
        ExchangeType
    );

    #endregion

    /// <summary>
    /// Input casing does not matter because the joined result is uppercased, e.g. "eth" and "usdc"
    /// give "ETHUSDC".
    /// </summary>
    public static string ConstructDisplaySymbol(string baseAsset, string quoteAsset) => (baseAsset + quoteAsset).ToUpperInvariant();

    /// <summary>
    /// Platform linking symbol (derived from <see cref="DisplaySymbol"/>)
    /// </summary>
    public string GetLinkingSymbol()
    {
        // Only HyperLiquid and Lighter pairs quoted in USDC get a rewritten symbol. Every other
        // pair links by its display symbol unchanged.
        if (ExchangeType is CommonExchangeType.HyperLiquid or CommonExchangeType.Lighter
            && Str.Equals(QuoteAsset, USDC.Value))
        {
            // Finds the last ordinal, case-sensitive match in the uppercased DisplaySymbol and
            // replaces it with USDT.Value, dropping any text after the match. When there is no
            // match, the display symbol is returned as is.
            var index = DisplaySymbol.LastIndexOf(USDC.Value, StringComparison.Ordinal);
            return index >= 0 ? DisplaySymbol[..index] + USDT.Value : DisplaySymbol;
        }

        return DisplaySymbol;
    }
}

/// <summary>
/// The shared instance has empty assets, so its DisplaySymbol is empty. Its settable members are
/// shared, so a change made through one user is seen by every other.
/// </summary>
public static class CurrencyPairDefaults
{
    /// <summary>
    /// Gets the default instance of <see cref="CurrencyPair"/> used as a fallback or baseline.
    /// </summary>
    /// <remarks>
    /// This instance is initialized with default placeholders and is primarily intended for scenarios
    /// where a concrete <see cref="CurrencyPair"/> value is required but no specific trading pair has been defined.
    /// </remarks>
    public static CurrencyPair Instance { get; } = new()
    {
        Status = CommonSymbolStatus.Trading,
        Symbol = "N/A",
        QuoteAsset = string.Empty,
        BaseAsset = string.Empty,
        ExchangeType = CommonExchangeType.Binance,
        MarketType = MarketType.Spot
    };
}
