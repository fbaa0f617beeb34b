using System.Text.Json.Serialization;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;

/// <summary>
/// Reply of get_screener_densities_snapshot: the screener book's bid and ask densities after filters, sort and cap.
/// </summary>
public sealed class ScreenerDensitiesSnapshotDto
{
    [JsonPropertyName("screener_scope_config_synced")]
    public bool ScreenerScopeConfigSynced { get; init; }

    [JsonPropertyName("filter_exchange")]
    public string? FilterExchange { get; init; }

    [JsonPropertyName("filter_market_type")]
    public string? FilterMarketType { get; init; }

    /// <summary>Rows of the book's bid side before filters.</summary>
    [JsonPropertyName("bids_total")]
    public int BidsTotal { get; init; }

    /// <summary>Rows of the book's ask side before filters.</summary>
    [JsonPropertyName("asks_total")]
    public int AsksTotal { get; init; }

    [JsonPropertyName("side")]
    public required string Side { get; init; }

    [JsonPropertyName("sort_by")]
    public required string SortBy { get; init; }

    [JsonPropertyName("sort_desc")]
    public bool SortDesc { get; init; }

    /// <summary>Null when no filter was given.</summary>
    [JsonPropertyName("applied_filters")]
    public ScreenerDensityFiltersDto? AppliedFilters { get; init; }

    [JsonPropertyName("bids")]
    public required IReadOnlyList<ScreenerUpdateDto> Bids { get; init; }

    [JsonPropertyName("asks")]
    public required IReadOnlyList<ScreenerUpdateDto> Asks { get; init; }
}

/// <summary>
/// The filters a screener density reply was read with, echoed back.
/// </summary>
public sealed class ScreenerDensityFiltersDto
{
    [JsonPropertyName("display_symbol")]
    public string? DisplaySymbol { get; init; }

    [JsonPropertyName("min_price_level_volume")]
    public decimal? MinPriceLevelVolume { get; init; }

    [JsonPropertyName("min_base_volume")]
    public decimal? MinBaseVolume { get; init; }

    [JsonPropertyName("min_price")]
    public decimal? MinPrice { get; init; }

    [JsonPropertyName("max_price")]
    public decimal? MaxPrice { get; init; }
}

/// <summary>
/// One screener density row.
/// </summary>
public sealed class ScreenerUpdateDto
{
    /// <summary>Set by the tools that split the rows by side.</summary>
    [JsonPropertyName("side")]
    public string? Side { get; init; }

    [JsonPropertyName("symbol")]
    public required string Symbol { get; init; }

    [JsonPropertyName("exchange")]
    public required string Exchange { get; init; }

    [JsonPropertyName("market_type")]
    public required string MarketType { get; init; }

    [JsonPropertyName("price")]
    public decimal Price { get; init; }

    [JsonPropertyName("price_level_volume")]
    public decimal PriceLevelVolume { get; init; }

    [JsonPropertyName("base_volume")]
    public decimal BaseVolume { get; init; }
}
