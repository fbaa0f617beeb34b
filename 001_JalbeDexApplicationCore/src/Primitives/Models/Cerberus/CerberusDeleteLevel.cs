/*
 * JSON request naming one level by its cerberus_id and level_id pair; both stay null until
 * assigned.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Models.Cerberus;

public class CerberusDeleteLevel
{
	[JsonPropertyName("cerberus_id")]
	public string CerberusID { get; set; } = null!;

	[JsonPropertyName("level_id")]
	public string LevelID { get; set; } = null!;
}
