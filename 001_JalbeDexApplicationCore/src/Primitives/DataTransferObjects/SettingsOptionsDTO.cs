/*
 * Defines the nested JSON shapes used inside the configuration sections: option-list wrappers,
 * order book volume thresholds, per-market defaults, trade quantity slots and cascade order
 * entries. Properties without initializers are null or zero when their key is absent. That
 * includes every List and most dictionaries, so consumers must check before iterating.
 */
using System.Text.Json.Serialization;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects
{
    /// <summary>
    /// This and the next three wrappers differ only in key and hold a List&lt;OptionDTO&gt; that
    /// stays null if the key is missing.
    /// </summary>
    public class AppearanceConfigurationDTO
    {
        [JsonPropertyName("appearance_options")]
        public List<OptionDTO> AppearanceOptions { get; set; }
    }

    public class TimeConfigurationDTO
    {
        [JsonPropertyName("time_options")]
        public List<OptionDTO> TimeOptions { get; set; }
    }

    public class LanguageConfigurationDTO
    {
        [JsonPropertyName("language_options")]
        public List<OptionDTO> LanguageOptions { get; set; }
    }

    public class OrderBookConfigurationDTO
    {
        [JsonPropertyName("orderbook_options")]
        public List<OptionDTO> OrderBookOptions { get; set; }
    }

    /// <summary>
    /// Carries its own version starting at 1. VolumeSettings starts as an empty object, but its
    /// Thresholds dictionary is still null until set.
    /// </summary>
    public class OrderBookGlobalVolumeSettingsOptionDTO
    {
        [JsonPropertyName("version")]
        public int Version { get; set; } = 1;

        [JsonPropertyName("volume_settings")]
        public OrderBookVolumeSettingsDTO VolumeSettings { get; set; } = new();
    }

    public class OrderBookMarketDefaultsOptionDTO
    {
        [JsonPropertyName("version")]
        public int Version { get; set; } = 1;

        /// <summary>
        /// Two-level map of int keys ending in a market config; System.Text.Json writes int
        /// dictionary keys as JSON strings and parses them back to int.
        /// </summary>
        [JsonPropertyName("exchanges")]
        public Dictionary<int, Dictionary<int, OrderBookMarketConfigDTO>> Exchanges { get; set; } = new();
    }

    public class OrderBookVolumeSettingsDTO
    {
        /// <summary>
        /// Keyed by int with no initializer, so it is null when "thresholds" is absent.
        /// </summary>
        [JsonPropertyName("thresholds")]
        public Dictionary<int, OrderBookVolumeThresholdSettingDTO> Thresholds { get; set; }
    }

    /// <summary>
    /// Stores the percent, dollar and lot figures side by side with the chosen input mode. Each is
    /// nullable, so an unset value is distinguishable from an explicit 0.
    /// </summary>
    public class OrderBookVolumeThresholdSettingDTO
    {
        [JsonPropertyName("input_mode")]
        public OrderBookVolumeInputMode? InputMode { get; set; }

        [JsonPropertyName("percent")]
        public decimal? Percent { get; set; }

        [JsonPropertyName("dollar")]
        public decimal? Dollar { get; set; }

        [JsonPropertyName("lot")]
        public decimal? Lot { get; set; }
    }

    public class OrderBookMarketConfigDTO
    {
        [JsonPropertyName("volume_settings")]
        public OrderBookVolumeSettingsDTO VolumeSettings { get; set; }

        [JsonPropertyName("trade_quantities")]
        public OrderBookMarketTradeQuantitiesDTO TradeQuantities { get; set; }
    }

    /// <summary>
    /// Five fixed slots rather than a list, so the slot count is part of the JSON shape; unset
    /// slots stay null.
    /// </summary>
    public class OrderBookMarketTradeQuantitiesDTO
    {
        [JsonPropertyName("quantity_1")]
        public decimal? Quantity1 { get; set; }

        [JsonPropertyName("quantity_2")]
        public decimal? Quantity2 { get; set; }

        [JsonPropertyName("quantity_3")]
        public decimal? Quantity3 { get; set; }

        [JsonPropertyName("quantity_4")]
        public decimal? Quantity4 { get; set; }

        [JsonPropertyName("quantity_5")]
        public decimal? Quantity5 { get; set; }
    }

    /// <summary>
    /// Distance is non-nullable and reads as 0 when missing, while Quantity and its type stay null.
    /// </summary>
    public class OrderBookCascadeOrderDTO
    {
        [JsonPropertyName("quantity")]
        public decimal? Quantity { get; set; }

        [JsonPropertyName("trading_quantity_type")]
        public TradingQuantityType? TradingQuantityType { get; set; }

        [JsonPropertyName("has_custom_quantity")]
        public bool HasCustomQuantity { get; set; }

        [JsonPropertyName("distance")]
        public decimal Distance { get; set; }
    }

    /// <summary>
    /// Both values are plain decimals and read as 0 if their keys are absent.
    /// </summary>
    public class AutoCascadeOrderDTO
    {
        [JsonPropertyName("quantity_percent")]
        public decimal QuantityPercent { get; set; }

        [JsonPropertyName("distance")]
        public decimal Distance { get; set; }
    }

    /// <summary>
    /// Null when "pairs" is missing, as no initializer is given.
    /// </summary>
    public class OrderBookPairsConfigurationDTO
    {
        [JsonPropertyName("pairs")]
        public List<OrderBookPairDTO> Pairs { get; set; }
    }
}
