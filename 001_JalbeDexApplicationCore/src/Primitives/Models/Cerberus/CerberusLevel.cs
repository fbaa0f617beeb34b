/*
 * JSON models describing a price level to create: the market it belongs to, its price and volume,
 * and a required TriggerParams block. The required modifier makes object initializers supply
 * TriggerParams.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Models.Cerberus;

public class CerberusLevel
{
	[JsonPropertyName("pair")]
	public string Pair { get; set; } = string.Empty;

	[JsonPropertyName("exchange_type")]
	public CommonExchangeType ExchangeType { get; set; }

	[JsonPropertyName("market_type")]
	public MarketType MarketType { get; set; }

	[JsonPropertyName("price_level")]
	public decimal PriceLevel { get; set; }

	[JsonPropertyName("price_volume")]
	public decimal PriceVolume { get; set; }

	[JsonPropertyName("trigger_params")]
	public required TriggerParams TriggerParams { get; set; }
}

/// <summary>
/// Each trigger pairs a bool switch with a nullable value. The type does not enforce that the value
/// is present when its switch is true, so readers must handle null.
/// </summary>
public class TriggerParams
{
	[JsonPropertyName("trigger_by_distance")]
	public bool TriggerByDistance { get; set; }

	[JsonPropertyName("trigger_distance")]
	public decimal? TriggerDistance { get; set; }

	[JsonPropertyName("trigger_by_volume_change")]
	public bool TriggerByVolumeChange { get; set; }

	[JsonPropertyName("trigger_volume_change_percent")]
	public decimal? TriggerVolumeChangePercent { get; set; }

	[JsonPropertyName("spread_above")]
	public bool? SpreadAbove { get; set; }
}
