/*
 * JSON request that selects levels by pair, exchange type and market type rather than by id. Pair
 * defaults to an empty string.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Models.Cerberus;

public class CerberusDeleteAllLevels
{
	[JsonPropertyName("pair")]
	public string Pair { get; set; } = string.Empty;

	[JsonPropertyName("exchange_type")]
	public CommonExchangeType ExchangeType { get; set; }

	[JsonPropertyName("market_type")]
	public MarketType MarketType { get; set; }
}
