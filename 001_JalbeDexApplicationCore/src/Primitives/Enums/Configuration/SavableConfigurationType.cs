namespace JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

/// <summary>
/// Implicit values are positional; append new kinds only, since inserting one shifts every value
/// after it.
/// </summary>
public enum SavableConfigurationType
{
    Appearance,
    Themes,
    Hotkeys,
    Language,
    OrderBookPresets,
    OrderBookPreset,
    OrderBookTradeQuantities,
    OrderBookGeneric,
    Sounds,
    ChartGeneric,
    ScreenerGeneric,
    WatchlistPresets,
    Drawings,
    HotkeyGroup,
    Credentials,
    CredentialsUnchanged,
    CerberusGeneric,
    FontFamily,
    Time,
    WatchlistGeneric,
    WorkspaceGeneric,
    Availability,
    OverlayClocks,
    McpLocal,
    ChartHeatmapPairFilters,

    /// <summary>General trading panel options.</summary>
    ChartTradingPanelGeneric,

    /// <summary>Per-theme trading panel color overrides.</summary>
    ChartTradingPanelTheme,
    /// <summary>The credentials password changed; the credentials are saved under a new key.</summary>
    CredentialsPassword
}
