namespace JalbeDex.Presentation.ViewModels.Configuration.OrderBook;

/// <summary>
/// Level of the volume-threshold settings a row edits: the global defaults, the defaults of one
/// market, or one preset.
/// </summary>
public enum OrderBookVolumeThresholdRowScope
{
    GlobalDefaults,
    MarketDefaults,
    Preset
}
