/*
 * Holds the display settings of a version 1 order book, read from snake_case JSON keys. These
 * cover visibility flags, tick and cluster render styles, font sizes and the dynamic price step
 * values. The migration turns every property into one option, so a missing key still produces an
 * option with that property's default.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy;

public class LegacyV1OrderBookStyleDTO
{
    [JsonPropertyName("show_blank_ticks")]
    public bool ShowBlankTicks { get; set; }

    [JsonPropertyName("show_ticks_grid")]
    public bool ShowTicksGrid { get; set; }

    [JsonPropertyName("thousands_reduction")]
    public bool ThousandsReduction { get; set; }

    [JsonPropertyName("dollar_mode")]
    public bool DollarMode { get; set; }

    [JsonPropertyName("show_ruler")]
    public bool ShowRuler { get; set; }

    [JsonPropertyName("show_grid")]
    public bool ShowGrid { get; set; }

    [JsonPropertyName("ticks_shape")]
    public TradeTickRenderType TicksShape { get; set; }

    [JsonPropertyName("cluster_fill_style")]
    public TickClusterRenderType ClusterFillStyle { get; set; }

    /// <summary>
    /// When font_size is absent from the JSON, the initializer keeps 12, so the migrated option
    /// carries 12 rather than 0; ticks_font_size below works the same way.
    /// </summary>
    [JsonPropertyName("font_size")] 
    public int FontSize { get; set; } = 12;

    [JsonPropertyName("ticks_font_size")]
    public int TicksFontSize { get; set; } = 12;

    [JsonPropertyName("use_dynamic_step")]
    public bool UseDynamicStep { get; set; }

    /// <summary>
    /// With no initializer, a missing base_dynamic_step or dynamic_step_change migrates as 0.
    /// </summary>
    [JsonPropertyName("base_dynamic_step")]
    public decimal BaseDynamicStep { get; set; }

    [JsonPropertyName("dynamic_step_change")]
    public decimal DynamicStepChange { get; set; }

    [JsonPropertyName("invert_price_step_change")]
    public bool InvertPriceStepChange { get; set; }
}
