/*
 * Identifies the sections of the settings area, from Profile = 0 to OverlayClocks = 26.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Configuration
{
    public enum ConfigurationAreaType
    {
        Profile,
        Connections,
        ProxyConnections,
        Appearance,
        Hotkeys,
        Language,
        OrderBookPreset,
        OrderBookGeneric,
        Sounds,
        ChartGeneric,
        WatchlistGeneric,
        ScreenerGeneric,
        ExchangeAvailability,
        CerberusConnections,
        TimeZone,
        TradingGeneric,
        ExternalIntegrations,
        Workspace,
        /// <summary>
        /// The hotkey and appearance subsections sit after Workspace, away from the broad
        /// Appearance (3) and Hotkeys (4) areas, so values do not reflect nesting; HotkeysGeneral
        /// is 18 and AppearanceApplication is 21.
        /// </summary>
        HotkeysGeneral,
        HotkeysOrderBook,
        HotkeysCharts,
        AppearanceApplication,
        AppearanceOrderBook,
        AppearanceChart,
        AppearanceScreener,
        AppearanceWatchlist,
        OverlayClocks,
    }
}
