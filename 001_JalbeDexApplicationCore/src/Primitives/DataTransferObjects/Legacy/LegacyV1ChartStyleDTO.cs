using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy;

/// <summary>
/// Data transfer object representing a legacy chart style configuration.
/// </summary>
public class LegacyV1ChartStyleDTO
{
    /// <summary>
    /// Gets or sets a value indicating whether candle borders are shown.
    /// </summary>
    [JsonPropertyName("show_candle_border")]
    public bool ShowCandleBorder { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the chart grid is shown.
    /// </summary>
    [JsonPropertyName("show_grid")]
    public bool ShowGrid { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the background symbol text is shown.
    /// </summary>
    [JsonPropertyName("show_background_symbol_text")]
    public bool ShowBackgroundSymbolText { get; set; }

    /// <summary>
    /// Gets or sets the font size for chart text.
    /// </summary>
    [JsonPropertyName("font_size")]
    public int FontSize { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether screener levels are shown on the chart.
    /// </summary>
    [JsonPropertyName("show_screener_levels")]
    public bool ShowScreenerLevels { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether active positions are shown on the chart.
    /// </summary>
    [JsonPropertyName("show_positions")]
    public bool ShowPositions { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether open orders are shown on the chart.
    /// </summary>
    [JsonPropertyName("show_orders")]
    public bool ShowOrders { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether volume statuses are displayed in dollars.
    /// </summary>
    [JsonPropertyName("status_volumes_as_dollars")]
    public bool StatusVolumesAsDollars { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether crosshairs are synced across windows/charts.
    /// </summary>
    [JsonPropertyName("sync_crosshairs")]
    public bool SyncCrosshairs { get; set; }

    /// <summary>
    /// Gets or sets the screen side where position indicators are displayed.
    /// </summary>
    [JsonPropertyName("position_indicator_side")]
    public PositionIndicatorSide PositionIndicatorSide { get; set; }
}
