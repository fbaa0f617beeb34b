/*
 * Holds the four Cerberus rule settings in the first legacy JSON layout and converts them into the
 * current option-list form. MigrateFromLegacyV1 returns a new CerberusGenericConfigurationDTO
 * whose CerberusOptions list holds one option per legacy property.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy;

/// <summary>
/// Configuration for extra Cerberus rules.
/// </summary>
public class LegacyV1CerberusGenericConfigurationDTO
{
	[JsonPropertyName("enable_density_volume_change_signal")]
	public bool EnableDensityVolumeChangeSignal { get; set; }

	[JsonPropertyName("enable_distance_signal")]
	public bool EnableDistanceSignal { get; set; }

	[JsonPropertyName("density_volume_change_signal_percent")]
	public decimal DensityVolumeChangeSignalPercent { get; set; }

	[JsonPropertyName("density_distance_signal_percent")]
	public decimal DensityDistanceSignalPercent { get; set; }

	public CerberusGenericConfigurationDTO MigrateFromLegacyV1()
	{
		CerberusGenericConfigurationDTO result = new();

		// Each value is paired with its own OptionType. A key missing from the stored JSON still
		// yields an option, carrying false or 0.
		List<OptionDTO> cerberusOptions =
		[
			ConfigurationOptionsMapper.CreateOption(EnableDensityVolumeChangeSignal, OptionType.CerberusEnableDensityVolumeChangeSignal),
			ConfigurationOptionsMapper.CreateOption(EnableDistanceSignal, OptionType.CerberusEnableDistanceSignal),
			ConfigurationOptionsMapper.CreateOption(DensityVolumeChangeSignalPercent, OptionType.CerberusDensityVolumeChangeSignalPercent),
			ConfigurationOptionsMapper.CreateOption(DensityDistanceSignalPercent, OptionType.CerberusDensityDistanceSignalPercent)
		];

		result.CerberusOptions = cerberusOptions;

		return result;
	}
}
