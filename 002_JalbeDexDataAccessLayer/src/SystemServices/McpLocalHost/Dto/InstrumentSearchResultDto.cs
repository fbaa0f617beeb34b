using System.Text.Json.Serialization;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;

/// <summary>
/// Represents a supported trading instrument returned by local MCP search and lookup operations.
/// </summary>
public sealed class InstrumentSearchResultDto
{
    /// <summary>
    /// Gets or initializes the human-friendly market symbol exposed to operators.
    /// </summary>
    [JsonPropertyName("display_symbol")]
    public required string DisplaySymbol { get; init; }

    /// <summary>
    /// Gets or initializes the exchange-native market symbol used by catalog operations.
    /// </summary>
    [JsonPropertyName("symbol")]
    public required string Symbol { get; init; }

    /// <summary>
    /// Gets or initializes the base asset symbol for the instrument.
    /// </summary>
    [JsonPropertyName("base_asset")]
    public required string BaseAsset { get; init; }

    /// <summary>
    /// Gets or initializes the quote asset symbol for the instrument.
    /// </summary>
    [JsonPropertyName("quote_asset")]
    public required string QuoteAsset { get; init; }

    /// <summary>
    /// Gets or initializes the exchange code that owns the instrument.
    /// </summary>
    [JsonPropertyName("exchange")]
    public string Exchange { get; init; } = string.Empty;

    /// <summary>
    /// Gets or initializes the market type such as spot or futures.
    /// </summary>
    [JsonPropertyName("market_type")]
    public string MarketType { get; init; } = string.Empty;

    /// <summary>
    /// Gets or initializes the lifecycle status reported by the exchange.
    /// </summary>
    [JsonPropertyName("status")]
    public string Status { get; init; } = string.Empty;

    /// <summary>
    /// Gets or initializes a value indicating whether the instrument is currently tradable.
    /// </summary>
    [JsonPropertyName("is_trading")]
    public bool IsTrading { get; init; }

    /// <summary>
    /// Gets or initializes the minimum price increment supported by the instrument.
    /// </summary>
    [JsonPropertyName("tick_size")]
    public decimal TickSize { get; init; }

    /// <summary>
    /// Gets or initializes the currently configured price precision for the instrument.
    /// </summary>
    [JsonPropertyName("price_precision")]
    public int PricePrecision { get; init; }

    /// <summary>
    /// Gets or initializes the currently configured leverage for the instrument.
    /// </summary>
    [JsonPropertyName("leverage")]
    public int Leverage { get; init; }

    /// <summary>
    /// Gets or initializes the minimum order notional supported by the instrument.
    /// </summary>
    [JsonPropertyName("min_notional")]
    public decimal MinNotional { get; init; }

    /// <summary>
    /// Gets or initializes the minimum order quantity supported by the instrument.
    /// </summary>
    [JsonPropertyName("min_lot")]
    public decimal MinLot { get; init; }

    /// <summary>
    /// Gets or initializes the maximum order quantity supported by the instrument.
    /// </summary>
    [JsonPropertyName("max_lot")]
    public decimal MaxLot { get; init; }

    /// <summary>
    /// Gets or initializes the minimum market-order quantity supported by the instrument.
    /// </summary>
    [JsonPropertyName("market_min_lot")]
    public decimal MarketMinLot { get; init; }

    /// <summary>
    /// Gets or initializes the maximum market-order quantity supported by the instrument.
    /// </summary>
    [JsonPropertyName("market_max_lot")]
    public decimal MarketMaxLot { get; init; }

    /// <summary>
    /// Gets or initializes the order quantity precision supported by the exchange instrument.
    /// </summary>
    [JsonPropertyName("lot_quantity_precision")]
    public int LotQuantityPrecision { get; init; }

    /// <summary>
    /// Gets or initializes the order quantity step size supported by the exchange instrument.
    /// </summary>
    [JsonPropertyName("lot_quantity_step")]
    public decimal? LotQuantityStep { get; init; }

    /// <summary>
    /// Gets or initializes the contract multiplier applied by the instrument.
    /// </summary>
    [JsonPropertyName("contract_multiplier")]
    public decimal ContractMultiplier { get; init; }

    /// <summary>
    /// Gets or initializes the asset used to settle exchange fees.
    /// </summary>
    [JsonPropertyName("fee_asset")]
    public string FeeAsset { get; init; } = string.Empty;

    /// <summary>
    /// Gets or initializes the taker fee rate for the instrument.
    /// </summary>
    [JsonPropertyName("taker_fee")]
    public decimal? TakerFee { get; init; }

    /// <summary>
    /// Gets or initializes the maker fee rate for the instrument.
    /// </summary>
    [JsonPropertyName("maker_fee")]
    public decimal? MakerFee { get; init; }
}
