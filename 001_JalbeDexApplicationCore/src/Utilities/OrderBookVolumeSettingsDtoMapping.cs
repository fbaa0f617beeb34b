/*
 * Copies per-market order book volume thresholds and trade-quantity presets between live settings
 * objects and their DTOs. Apply rebuilds the settings from a DTO and normalizes each stored value
 * through OrderBookVolumeThresholdValidation. ToDto writes back only thresholds that carry an
 * override, and the trade-quantity pair does the same for five fixed slots. IsMarketConfigEmpty
 * lets callers recognize a market DTO that holds neither kind of override.
 */
using System;
using System.Collections.Generic;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Volume;

namespace JalbeDex.ApplicationCore.Utilities;

/// <summary>
/// Applies and serializes per-market order book volume threshold overrides and trade quantity presets.
/// </summary>
public static class OrderBookVolumeSettingsDtoMapping
{
    /// <summary>
    /// Applies threshold overrides from a per-market DTO onto a settings instance.
    /// </summary>
    public static void Apply(OrderBookVolumeSettings target, OrderBookVolumeSettingsDTO dto)
    {
        // A null DTO leaves the target exactly as it was, with no reset, whereas a DTO whose
        // Thresholds is null still resets everything below.
        if (dto == null)
        {
            return;
        }

        // Clearing first means that any field absent from the DTO ends up in its reset state
        // instead of keeping an earlier override.
        target.ResetAll();

        if (dto.Thresholds == null)
        {
            return;
        }

        foreach (KeyValuePair<int, OrderBookVolumeThresholdSettingDTO> entry in dto.Thresholds)
        {
            // Keys are stored as plain ints, so a value that matches no enum member is skipped
            // before the cast and never reaches target.Get.
            if (!Enum.IsDefined(typeof(OrderBookVolumeThresholdField), entry.Key))
            {
                continue;
            }

            OrderBookVolumeThresholdField field = (OrderBookVolumeThresholdField)entry.Key;
            OrderBookVolumeThresholdSettingDTO value = entry.Value;
            // A null entry is skipped, which leaves that setting in its reset state.
            if (value == null)
            {
                continue;
            }

            OrderBookVolumeThresholdSetting setting = target.Get(field);
            // InputMode is copied unchanged, while each unit value is normalized per field only
            // when present, and a null stays null.
            setting.InputMode = value.InputMode;
            setting.Percent = value.Percent == null ? null : OrderBookVolumeThresholdValidation.NormalizePercentValue(field, value.Percent.Value);
            setting.Dollar = value.Dollar == null ? null : OrderBookVolumeThresholdValidation.NormalizeDollarValue(field, value.Dollar.Value);
            setting.Lot = value.Lot == null ? null : OrderBookVolumeThresholdValidation.NormalizeLotValue(field, value.Lot.Value);
        }
    }

    /// <summary>
    /// Builds a DTO containing stored threshold overrides.
    /// </summary>
    public static OrderBookVolumeSettingsDTO ToDto(OrderBookVolumeSettings source)
    {
        Dictionary<int, OrderBookVolumeThresholdSettingDTO> thresholds = new();

        foreach (KeyValuePair<OrderBookVolumeThresholdField, OrderBookVolumeThresholdSetting> entry in source.Thresholds)
        {
            OrderBookVolumeThresholdSetting setting = entry.Value;
            // Settings with neither a mode override nor a value override are left out, so a market
            // with only default settings produces no entries.
            if (!setting.HasModeOverride && !setting.HasValueOverride)
            {
                continue;
            }

            thresholds[(int)entry.Key] = new OrderBookVolumeThresholdSettingDTO
            {
                InputMode = setting.InputMode,
                Percent = setting.Percent,
                Dollar = setting.Dollar,
                Lot = setting.Lot
            };
        }

        // An empty dictionary is written as null, and IsThresholdsEmpty treats null the same as an
        // empty dictionary.
        return new OrderBookVolumeSettingsDTO { Thresholds = thresholds.Count > 0 ? thresholds : null };
    }

    /// <summary>
    /// Applies per-market trade quantity presets from a DTO.
    /// </summary>
    public static void ApplyTradeQuantities(OrderBookTradeQuantityDefaults target, OrderBookMarketTradeQuantitiesDTO dto)
    {
        if (dto == null)
        {
            return;
        }

        // Each of the five slots is passed to Set with its DTO value, null values included.
        target.Set(TradingQuantityType.Quantity1, dto.Quantity1);
        target.Set(TradingQuantityType.Quantity2, dto.Quantity2);
        target.Set(TradingQuantityType.Quantity3, dto.Quantity3);
        target.Set(TradingQuantityType.Quantity4, dto.Quantity4);
        target.Set(TradingQuantityType.Quantity5, dto.Quantity5);
    }

    /// <summary>
    /// Builds a market trade quantity DTO from live defaults.
    /// </summary>
    public static OrderBookMarketTradeQuantitiesDTO ToMarketTradeQuantitiesDto(OrderBookTradeQuantityDefaults source)
    {
        // Returns null rather than a DTO with five nulls when nothing is set, so callers must
        // handle a null result.
        if (source.IsEmpty)
        {
            return null;
        }

        return new OrderBookMarketTradeQuantitiesDTO
        {
            Quantity1 = source.Get(TradingQuantityType.Quantity1),
            Quantity2 = source.Get(TradingQuantityType.Quantity2),
            Quantity3 = source.Get(TradingQuantityType.Quantity3),
            Quantity4 = source.Get(TradingQuantityType.Quantity4),
            Quantity5 = source.Get(TradingQuantityType.Quantity5)
        };
    }

    /// <summary>
    /// Indicates whether a market DTO stores no order book overrides.
    /// </summary>
    public static bool IsMarketConfigEmpty(OrderBookMarketConfigDTO dto) =>
        (dto.VolumeSettings == null || IsThresholdsEmpty(dto.VolumeSettings)) &&
        (dto.TradeQuantities == null || IsTradeQuantitiesEmpty(dto.TradeQuantities));

    /// <summary>
    /// Returns true when Thresholds is null or has no entries.
    /// </summary>
    private static bool IsThresholdsEmpty(OrderBookVolumeSettingsDTO dto) => dto.Thresholds == null || dto.Thresholds.Count == 0;

    /// <summary>
    /// Returns true only when all five quantities are null, so any non-null value, whatever it is,
    /// counts as stored.
    /// </summary>
    private static bool IsTradeQuantitiesEmpty(OrderBookMarketTradeQuantitiesDTO dto) =>
        dto.Quantity1 == null &&
        dto.Quantity2 == null &&
        dto.Quantity3 == null &&
        dto.Quantity4 == null &&
        dto.Quantity5 == null;
}
