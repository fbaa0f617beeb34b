/*
 * Holds fixed lists of configuration areas, each pairing a name translation key with a group
 * translation key and tagged with a ConfigurationAreaType. One list covers the whole application,
 * and four smaller lists cover order book, screener, chart and trading areas. Each list is built
 * once, when the class is first touched. Each is exposed through a property that hands every
 * caller the same collection instance, so callers share one list rather than getting their own
 * copy.
 */
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration;

namespace JalbeDex.ApplicationCore.Utilities.Mappings;

public static class ConfigurationAreasMapper
{
	/// <summary>
	/// Entries that share a group key sit next to each other: account, connections, application,
	/// appearance, hotkeys, instruments and trading. The Appearance and Instruments groups reuse
	/// the same name keys. For example, InstrumentsConfigurationChart names both AppearanceChart
	/// and ChartGeneric, so only the group key and Type tell those entries apart.
	/// </summary>
	private static readonly EnhancedObservableCollection<ConfigurationAreaModel> _applicationConfigurationAreas =
	[
		new(TranslationKey.ProfileConfigurationName, TranslationKey.AccountSettingsConfigurationGroupName)
		{ Type = ConfigurationAreaType.Profile },
		new(TranslationKey.ExchangesConfigurationName, TranslationKey.ConnectionsSettingsConfigurationGroupName)
		{ Type = ConfigurationAreaType.Connections },
		new(TranslationKey.ProxyConnectionsConfigurationName, TranslationKey.ConnectionsSettingsConfigurationGroupName)
		{ Type = ConfigurationAreaType.ProxyConnections },
		new(TranslationKey.ExchangeAvailability, TranslationKey.ConnectionsSettingsConfigurationGroupName)
		{ Type = ConfigurationAreaType.ExchangeAvailability },
		new(TranslationKey.LanguageConfigurationName, TranslationKey.ApplicationSettingsConfigurationGroupName)
		{ Type = ConfigurationAreaType.Language },
		new(TranslationKey.SoundsConfigurationName, TranslationKey.ApplicationSettingsConfigurationGroupName)
		{ Type = ConfigurationAreaType.Sounds },
		new(TranslationKey.TimeZoneConfigurationName, TranslationKey.ApplicationSettingsConfigurationGroupName)
		{ Type = ConfigurationAreaType.TimeZone },
		new(TranslationKey.WorkspaceConfigurationName, TranslationKey.ApplicationSettingsConfigurationGroupName)
		{ Type = ConfigurationAreaType.Workspace },
		new(TranslationKey.CerberusConnections, TranslationKey.ApplicationSettingsConfigurationGroupName)
		{ Type = ConfigurationAreaType.CerberusConnections },
		new(TranslationKey.ExternalIntegrations, TranslationKey.ApplicationSettingsConfigurationGroupName)
		{ Type = ConfigurationAreaType.ExternalIntegrations },
		new(TranslationKey.AppearanceApplicationTabName, TranslationKey.AppearanceConfigurationGroupName)
		{ Type = ConfigurationAreaType.AppearanceApplication },
		new(TranslationKey.InstrumentsConfigurationOrderbook, TranslationKey.AppearanceConfigurationGroupName)
		{ Type = ConfigurationAreaType.AppearanceOrderBook },
		new(TranslationKey.InstrumentsConfigurationChart, TranslationKey.AppearanceConfigurationGroupName)
		{ Type = ConfigurationAreaType.AppearanceChart },
		new(TranslationKey.InstrumentsConfigurationScreener, TranslationKey.AppearanceConfigurationGroupName)
		{ Type = ConfigurationAreaType.AppearanceScreener },
		new(TranslationKey.InstrumentsConfigurationWatchlist, TranslationKey.AppearanceConfigurationGroupName)
		{ Type = ConfigurationAreaType.AppearanceWatchlist },
		new(TranslationKey.HotkeysCategoryGeneral, TranslationKey.HotkeysConfigurationGroupName)
		{ Type = ConfigurationAreaType.HotkeysGeneral },
		new(TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysConfigurationGroupName)
		{ Type = ConfigurationAreaType.HotkeysOrderBook },
		new(TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysConfigurationGroupName)
		{ Type = ConfigurationAreaType.HotkeysCharts },
		new(TranslationKey.InstrumentsConfigurationOrderbook, TranslationKey.InstrumentsConfigurationGroupName)
		{ Type = ConfigurationAreaType.OrderBookGeneric },
		new(TranslationKey.InstrumentsConfigurationChart, TranslationKey.InstrumentsConfigurationGroupName)
		{ Type = ConfigurationAreaType.ChartGeneric },
		new(TranslationKey.InstrumentsConfigurationWatchlist, TranslationKey.InstrumentsConfigurationGroupName)
		{ Type = ConfigurationAreaType.WatchlistGeneric },
		new(TranslationKey.InstrumentsConfigurationScreener, TranslationKey.InstrumentsConfigurationGroupName)
		{ Type = ConfigurationAreaType.ScreenerGeneric },
		new(TranslationKey.TradingGenericConfiguration, TranslationKey.TradingConfigurationGroupName)
		{ Type = ConfigurationAreaType.TradingGeneric }
	];

	/// <summary>
	/// Order book areas are a preset area and the generic area. This OrderBookGeneric entry uses
	/// GenericConfigurationName under the order book group. The application list names the same
	/// type with InstrumentsConfigurationOrderbook under the instruments group.
	/// </summary>
	private static readonly EnhancedObservableCollection<ConfigurationAreaModel> _orderBookConfigurationAreas =
	[
		new(TranslationKey.PresetConfigurationName, TranslationKey.OrderBookConfigurationGroupName)
		{ Type = ConfigurationAreaType.OrderBookPreset },
		new(TranslationKey.GenericConfigurationName, TranslationKey.OrderBookConfigurationGroupName)
		{ Type = ConfigurationAreaType.OrderBookGeneric }
	];

	/// <summary>
	/// Single screener area. Its ScreenerGeneric type matches an entry in the application list, but
	/// its name key is ScreenerFiltersConfigurationName rather than
	/// InstrumentsConfigurationScreener.
	/// </summary>
	private static readonly EnhancedObservableCollection<ConfigurationAreaModel> _screenerConfigurationAreas =
	[
		new(TranslationKey.ScreenerFiltersConfigurationName, TranslationKey.ScreenerConfigurationGroupName)
		{ Type = ConfigurationAreaType.ScreenerGeneric }
	];

	/// <summary>
	/// Single chart area, built with the same keys and type as the ChartGeneric entry of the
	/// application list. It is still a separate object created by its own new expression.
	/// </summary>
	private static readonly EnhancedObservableCollection<ConfigurationAreaModel> _chartConfigurationAreas =
	[
		new(TranslationKey.InstrumentsConfigurationChart, TranslationKey.InstrumentsConfigurationGroupName)
		{ Type = ConfigurationAreaType.ChartGeneric }
	];

	/// <summary>
	/// Single trading area, a separate object with the same keys and type as the TradingGeneric
	/// entry of the application list.
	/// </summary>
	private static readonly EnhancedObservableCollection<ConfigurationAreaModel> _tradingConfigurationAreas =
	[
		new(TranslationKey.TradingGenericConfiguration, TranslationKey.TradingConfigurationGroupName)
		{ Type = ConfigurationAreaType.TradingGeneric }
	];

	/// <summary>
	/// Each property returns the stored field itself on every get, not a new collection, so all
	/// callers share one instance per list.
	/// </summary>
	public static EnhancedObservableCollection<ConfigurationAreaModel> ApplicationConfigurationAreas => _applicationConfigurationAreas;

	public static EnhancedObservableCollection<ConfigurationAreaModel> OrderBookConfigurationAreas => _orderBookConfigurationAreas;

	public static EnhancedObservableCollection<ConfigurationAreaModel> ScreenerConfigurationAreas => _screenerConfigurationAreas;

	public static EnhancedObservableCollection<ConfigurationAreaModel> ChartConfigurationAreas => _chartConfigurationAreas;

	public static EnhancedObservableCollection<ConfigurationAreaModel> TradingConfigurationAreas => _tradingConfigurationAreas;
}
