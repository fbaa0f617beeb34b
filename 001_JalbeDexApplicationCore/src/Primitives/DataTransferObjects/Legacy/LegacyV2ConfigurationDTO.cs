/*
 * Reads the second legacy configuration layout and turns it into the current ConfigurationDTO. The
 * server part holds the per-area sections, and the derived class adds sync and version fields.
 * Migration reuses most sections as they are and only converts the screener section.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy;

public class LegacyV2ServerConfigurationDTO
{
	[JsonPropertyName("appearance_configuration")]
	public AppearanceConfigurationDTO AppearanceConfiguration { get; set; }

	[JsonPropertyName("language_configuration")]
	public LanguageConfigurationDTO LanguageConfiguration { get; set; }

	[JsonPropertyName("orderbook_configuration")]
	public OrderBookConfigurationDTO OrderBookConfiguration { get; set; }

	[JsonPropertyName("orderbook_pairs_configuration")]
	public OrderBookPairsConfigurationDTO OrderBookPairsConfiguration { get; set; }

	[JsonPropertyName("chart_configuration")]
	public ChartConfigurationDTO ChartConfiguration { get; set; }

	[JsonPropertyName("hotkey_configuration")]
	public HotkeyConfigurationDTO HotkeyConfiguration { get; set; }

	[JsonPropertyName("theme_configuration")]
	public ThemeConfigurationDTO ThemeConfiguration { get; set; }

	[JsonPropertyName("screener_configuration")]
	public LegacyV2ScreenerConfigurationDTO ScreenerConfiguration { get; set; }

	[JsonPropertyName("cerberus_generic_configuration")]
	public CerberusGenericConfigurationDTO CerberusGenericConfiguration { get; set; }

	[JsonPropertyName("watchlist_configuration")]
	public WatchlistConfigurationDTO WatchlistConfiguration { get; set; }
}
/// <summary>
/// Adds local-only metadata on top of the server layout.
/// </summary>
public class LegacyV2ConfigurationDTO : LegacyV2ServerConfigurationDTO
{
	/// <summary>
	/// Indicates whether the configuration provided is synchronized on configuration server.
	/// </summary>
	[JsonPropertyName("synchronized")]
	public bool Synchronized { get; set; }

	/// <summary>
	/// The initializer runs before deserialization, so a file without a version key reads as 2.
	/// </summary>
	[JsonPropertyName("version")]
	public int Version { get; set; } = 2;

	public ConfigurationDTO MigrateFromLegacyV2(out HashSet<SavableConfigurationType> areasToMigrate)
	{
		// Tells the caller which saved areas changed shape. Here that is only ScreenerGeneric,
		// matching the single section converted below.
		areasToMigrate =
		[
			SavableConfigurationType.ScreenerGeneric
		];

		// Sections are assigned by reference, so the result shares them with this object. A null
		// screener section stays null through the ?. call.
		ConfigurationDTO result = new()
		{
			AppearanceConfiguration = AppearanceConfiguration,
			LanguageConfiguration = LanguageConfiguration,
			OrderBookConfiguration = OrderBookConfiguration,
			OrderBookPairsConfiguration = OrderBookPairsConfiguration,
			ChartConfiguration = ChartConfiguration,
			HotkeyConfiguration = HotkeyConfiguration,
			ThemeConfiguration = ThemeConfiguration,
			ScreenerConfiguration = ScreenerConfiguration?.MigrateFromLegacyV2(),
			CerberusGenericConfiguration = CerberusGenericConfiguration
		};

		return result;
	}
}
