/*
 * Models the heatmap pair filter configuration for JSON: a root object holds a list of filters,
 * and each filter names a pair by symbol, exchange and market type and sets a minimal volume for
 * it.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

public class ChartHeatmapPairFiltersConfigurationDTO
{
    [JsonPropertyName("pairs")]
    public List<ChartHeatmapPairFilterDTO> Pairs { get; set; } = new();
}

public class ChartHeatmapPairFilterDTO
{
    [JsonPropertyName("symbol")]
    public string Symbol { get; set; } = string.Empty;

    [JsonPropertyName("exchange")]
    public CommonExchangeType ExchangeType { get; set; }

    [JsonPropertyName("market_type")]
    public MarketType MarketType { get; set; }

    [JsonPropertyName("minimal_volume")]
    public decimal MinimalVolume { get; set; }
}
