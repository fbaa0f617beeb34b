using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy;

/// <summary>
/// Data transfer object containing configurations for stop orders, including stop limits, density change triggers, and automated stop loss/take profit settings.
/// </summary>
public class LegacyV1OrderBookStopOrdersDTO
{
    /// <summary>
    /// Gets or sets the price range for stop-limit orders.
    /// </summary>
    [JsonPropertyName("stop_limit_range")]
    public decimal StopLimitRange { get; set; }

    /// <summary>
    /// Gets or sets the percentage density change required to place a market order.
    /// </summary>
    [JsonPropertyName("density_change_place_market_order_percent")]
    public decimal DensityChangePlaceMarketOrderPercent { get; set; }

    /// <summary>
    /// Gets or sets the percentage density change required to trigger a notification signal.
    /// </summary>
    [JsonPropertyName("density_change_notify_percent")]
    public decimal DensityChangeSignalPercent { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to use automated stop loss placement.
    /// </summary>
    [JsonPropertyName("use_auto_stop_loss")]
    public bool UseAutoSl { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to use automated take profit placement.
    /// </summary>
    [JsonPropertyName("use_auto_take_profit")]
    public bool UseAutoTp { get; set; }
    
    /// <summary>
    /// Gets or sets the volume threshold percentage for automated stop loss placement.
    /// </summary>
    [JsonPropertyName("auto_stop_loss_percent_range")]
    public decimal AutoSlRangePercent { get; set; }

    /// <summary>
    /// Gets or sets the volume threshold percentage for automated take profit placement.
    /// </summary>
    [JsonPropertyName("auto_take_profit_percent_range")]
    public decimal AutoTpRangePercent { get; set; }
}
