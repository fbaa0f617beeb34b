/*
 * JSON model of a level that has already been created. It is addressed by its cerberus_id and
 * level_id, and carries the same price, volume and trigger fields as CerberusLevel.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Models.Cerberus;

public class CerberusCreatedLevel
{
	[JsonPropertyName("cerberus_id")]
	public string CerberusID { get; set; } = null!;

	[JsonPropertyName("level_id")]
	public string LevelID { get; set; } = null!;

	[JsonPropertyName("price_level")]
	public decimal PriceLevel { get; set; }

	[JsonPropertyName("price_volume")]
	public decimal PriceVolume { get; set; }

	[JsonPropertyName("trigger_params")]
	public required TriggerParams TriggerParams { get; set; }
}
