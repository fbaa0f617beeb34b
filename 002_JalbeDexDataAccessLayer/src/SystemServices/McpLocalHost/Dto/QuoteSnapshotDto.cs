using System.Text.Json.Serialization;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;

/// <summary>
/// Точный снимок котировки/рынка по одному символу (параметр <c>symbol</c> инструмента <c>mcp_quote</c>).
/// Поле <c>snapshot_kind</c> всегда <c>exact_quote</c>.
/// </summary>
public sealed class QuoteSnapshotDto
{
    /// <summary>Тип полезной нагрузки: <c>exact_quote</c> — снимок по одному символу через <c>mcp_quote</c>.</summary>
    [JsonPropertyName("snapshot_kind")] public string SnapshotKind { get; init; } = Infrastructure.McpLocalHostImplementation.QuotePayloadSnapshotKindExact;

    /// <summary>Человекочитаемый символ как на бирже, например <c>BTCUSDT</c>.</summary>
    [JsonPropertyName("display_symbol")]
    public required string DisplaySymbol { get; init; }

    /// <summary>Символ, согласованный с <see cref="DisplaySymbol"/>.</summary>
    [JsonPropertyName("symbol")]
    public required string Symbol { get; init; }

    /// <summary>
    /// Base asset of the pair, for example BTC in BTCUSDT.
    /// </summary>
    [JsonPropertyName("base_asset")]
    public required string BaseAsset { get; init; }

    /// <summary>
    /// Quote asset of the pair; Volume24H is expressed in this asset.
    /// </summary>
    [JsonPropertyName("quote_asset")]
    public required string QuoteAsset { get; init; }

    /// <summary>
    /// Empty string when not set, unlike the required symbol and asset fields.
    /// </summary>
    [JsonPropertyName("exchange")]
    public string Exchange { get; init; } = string.Empty;

    /// <summary>Сегмент: <c>spot</c> | <c>futures</c>.</summary>
    [JsonPropertyName("market_type")]
    public string MarketType { get; init; } = string.Empty;

    /// <summary>Текущая цена последней сделки на сегменте.</summary>
    [JsonPropertyName("market_price")]
    public decimal MarketPrice { get; init; }

    /// <summary>Объём за 24 часа в <see cref="QuoteAsset"/>.</summary>
    [JsonPropertyName("volume_24h")]
    public decimal Volume24H { get; init; }

    /// <summary>Изменение цены за сутки, проценты.</summary>
    [JsonPropertyName("change_24h_percent")]
    public decimal Change24H { get; init; }

    /// <summary>Фьючерсная марка для фьючерсного сегмента; иначе <c>null</c>.</summary>
    [JsonPropertyName("futures_mark_price")]
    public decimal? FuturesMarkPrice { get; init; }

    /// <summary>Фьючерсный индекс для фьючерсного сегмента; иначе <c>null</c>.</summary>
    [JsonPropertyName("futures_index_price")]
    public decimal? FuturesIndexPrice { get; init; }

    /// <summary>Признак того, что данные скринера ещё пересобираются.</summary>
    [JsonPropertyName("screener_updating")]
    public bool ScreenerUpdating { get; set; }

    /// <summary>Изменение цены за последний час (если есть нужные свечи; иначе <c>null</c>).</summary>
    [JsonPropertyName("change_1h_percent")]
    public decimal? Change1HPercent { get; set; }

    /// <summary>Изменение цены за последние четыре часа.</summary>
    [JsonPropertyName("change_4h_percent")]
    public decimal? Change4HPercent { get; set; }

    /// <summary>Волатильность в процентах (NATR, %).</summary>
    [JsonPropertyName("natr_percent")]
    public decimal? NatrPercent { get; set; }

    /// <summary>Корреляция с эталоном <c>BTCUSDT</c>.</summary>
    [JsonPropertyName("btc_correlation")]
    public decimal? BtcCorrelation { get; set; }

    /// <summary>Относительный объём в процентах.</summary>
    [JsonPropertyName("relative_volume_percent")]
    public decimal? RelativeVolumePercent { get; set; }

    /// <summary>Объём последней свечи (для колонки относительного объёма).</summary>
    [JsonPropertyName("latest_candle_volume")]
    public decimal? LatestCandleVolume { get; set; }

    /// <summary>Средний объём свечей.</summary>
    [JsonPropertyName("average_volume")]
    public decimal? AverageVolume { get; set; }

    /// <summary>Волатильность в процентах.</summary>
    [JsonPropertyName("volatility_percent")]
    public decimal? VolatilityPercent { get; set; }

    /// <summary>Расширение волатильности в процентах.</summary>
    [JsonPropertyName("volatility_expand_percent")]
    public decimal? VolatilityExpandPercent { get; set; }

    /// <summary>Импульс в процентах.</summary>
    [JsonPropertyName("impulse_percent")]
    public decimal? ImpulsePercent { get; set; }

    /// <summary>
    /// Trade counts are nullable decimals and stay null when the metric is not available for the
    /// symbol.
    /// </summary>
    [JsonPropertyName("trades_5m")]
    public decimal? Trades5m { get; set; }

    [JsonPropertyName("trades_1h")]
    public decimal? Trades1h { get; set; }

    [JsonPropertyName("trades_4h")]
    public decimal? Trades4h { get; set; }

    [JsonPropertyName("trades_24h")]
    public decimal? Trades24h { get; set; }

    /// <summary>Фактор нарастания объёма.</summary>
    [JsonPropertyName("volume_expand")]
    public decimal? VolumeExpand { get; set; }

    /// <summary>Ставка фандинга (проц.) при наличии.</summary>
    [JsonPropertyName("funding_rate_pct")]
    public decimal? FundingRatePercent { get; set; }

    /// <summary>Следующий запланированный фандинг в UTC при наличии.</summary>
    [JsonPropertyName("funding_next_time_utc")]
    public DateTime? FundingNextTimeUtc { get; set; }

    /// <summary>
    /// Funding-side mark price; kept separate from FuturesMarkPrice and may be null even on
    /// futures.
    /// </summary>
    [JsonPropertyName("funding_mark_price")]
    public decimal? FundingMarkPrice { get; set; }

    /// <summary>
    /// Funding-side index price; null when no funding data is present.
    /// </summary>
    [JsonPropertyName("funding_index_price")]
    public decimal? FundingIndexPrice { get; set; }
}

/// <summary>Снимок котировок по торговым парам биржи/сегмента.</summary>
public sealed class QuotesBulkSnapshotDto
{
    /// <summary>
    /// Defaults to the bulk kind so a bulk payload can be told apart from an exact quote by
    /// snapshot_kind alone.
    /// </summary>
    [JsonPropertyName("snapshot_kind")]
    public string SnapshotKind { get; init; } = Infrastructure.McpLocalHostImplementation.QuotePayloadSnapshotKindBulk;

    [JsonPropertyName("exchange")]
    public required string Exchange { get; init; }

    [JsonPropertyName("market_type")]
    public required string MarketType { get; init; }

    /// <summary>
    /// Pairs on the exchange segment before any filter is applied.
    /// </summary>
    [JsonPropertyName("trading_pairs_total")]
    public int TradingPairsTotal { get; init; }

    /// <summary>Число пар после предварительного фильтра (не больше <see cref="TradingPairsTotal"/>).</summary>
    [JsonPropertyName("pairs_after_pre_filter")]
    public int PairsAfterPreFilter { get; init; }

    /// <summary>Максимум строк в этом ответе.</summary>
    [JsonPropertyName("max_symbols")]
    public int MaxSymbols { get; init; }

    /// <summary>
    /// Rows actually sent; not more than MaxSymbols and equal to the Quotes count.
    /// </summary>
    [JsonPropertyName("returned_count")]
    public int ReturnedCount { get; init; }

    /// <summary>
    /// True when more pairs passed the filters than MaxSymbols allowed, for example 350 passing
    /// with a limit of 100 gives 100 rows and true.
    /// </summary>
    [JsonPropertyName("truncated")]
    public bool Truncated { get; init; }

    /// <summary>
    /// Sort key applied before truncation; empty string when not set.
    /// </summary>
    [JsonPropertyName("sort_by")]
    public string SortBy { get; init; } = string.Empty;

    [JsonPropertyName("sort_desc")]
    public bool SortDesc { get; init; }

    /// <summary>
    /// Defaults to an empty filter set, so the property is never null in output even if unset.
    /// </summary>
    [JsonPropertyName("applied_filters")]
    public QuoteFiltersDto AppliedFilters { get; init; } = new();

    /// <summary>
    /// Rows in sort order; each item carries its own exact_quote snapshot_kind default.
    /// </summary>
    [JsonPropertyName("quotes")]
    public required List<QuoteSnapshotDto> Quotes { get; init; }
}

/// <summary>Применённые к снимку пороги.</summary>
public sealed class QuoteFiltersDto
{
    /// <summary>
    /// Quote asset filter; empty string means no asset restriction was recorded.
    /// </summary>
    [JsonPropertyName("quote_asset")]
    public string QuoteAsset { get; init; } = string.Empty;

    /// <summary>
    /// Null thresholds mean the filter was not applied.
    /// </summary>
    [JsonPropertyName("min_price")]
    public decimal? MinPrice { get; init; }

    [JsonPropertyName("max_price")]
    public decimal? MaxPrice { get; init; }

    /// <summary>
    /// Compared against Volume24H, which is in the quote asset.
    /// </summary>
    [JsonPropertyName("min_volume_24h")]
    public decimal? MinVolume24H { get; init; }

    /// <summary>
    /// Percent bounds on Change24H; both may be set to form a range.
    /// </summary>
    [JsonPropertyName("min_change_24h_pct")]
    public decimal? MinChange24HPercent { get; init; }

    [JsonPropertyName("max_change_24h_pct")]
    public decimal? MaxChange24HPercent { get; init; }

    [JsonPropertyName("min_natr_pct")]
    public decimal? MinNatrPercent { get; init; }

    /// <summary>
    /// Threshold on the absolute impulse, so negative and positive moves of equal size pass alike.
    /// </summary>
    [JsonPropertyName("min_impulse_abs_pct")]
    public decimal? MinImpulseAbsPercent { get; init; }

    /// <summary>
    /// Threshold on RelativeVolumePercent.
    /// </summary>
    [JsonPropertyName("min_relative_volume_pct")]
    public decimal? MinRelativeVolumePercent { get; init; }

    /// <summary>Минимум сделок за 24 часа.</summary>
    [JsonPropertyName("min_trades_24h")]
    public decimal? MinTrades24H { get; init; }
}
