/*
 * Turns a deserialized version 1 order book configuration into the flat option list of
 * OrderBookConfigurationDTO. MigrateFromLegacyV1 walks the three top-level sections in a fixed
 * order: style, then stop orders, then the generic preset. For each section that is present, it
 * adds one option per setting, each built by ConfigurationOptionsMapper.CreateOption from a value
 * and an OptionType tag. Absent sections, and the absent nested parts of the generic preset, add
 * nothing. The list order therefore follows the code order, not the JSON order.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy;

/// <summary>
/// Root of the legacy JSON document; each section is nullable, so a missing key deserializes to
/// null and that whole section is skipped during migration.
/// </summary>
public class LegacyV1OrderBookConfigurationDTO
{
    [JsonPropertyName("orderbook_generic_preset")]
    public LegacyV1OrderBookGenericPresetDTO? OrderBookGenericPreset { get; set; }

    [JsonPropertyName("orderbook_style")]
    public LegacyV1OrderBookStyleDTO? OrderBookStyle { get; set; }

    [JsonPropertyName("orderbook_stop_orders")]
    public LegacyV1OrderBookStopOrdersDTO? OrderBookStopOrders { get; set; }


    /// <summary>
    /// Builds a new option list on each call by reading the sections of this object. The count
    /// depends only on which parts are present: a document with only orderbook_style gives 14
    /// options, and one with every part present and at least one cascade order gives 14 + 7 + 7 + 3
    /// + 3 + 2 + 1 + 1 = 38.
    /// </summary>
    public OrderBookConfigurationDTO MigrateFromLegacyV1()
    {
        // Starts empty, so if all three sections are null the result still holds a non-null, empty
        // list.
        var orderBookOptions = new List<OptionDTO>();

        // Map RootData
        if (OrderBookStyle is { } rootData)
        {
            // The property pattern above both tests for null and binds the section to rootData.
            // Inside, all fourteen style settings are added even when they hold default values,
            // for example FontSize 12 from the style class initializer when font_size is missing
            // from the JSON.
            orderBookOptions.Add(
                ConfigurationOptionsMapper.CreateOption(rootData.ShowBlankTicks, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookShowBlankTicks)
            );
            orderBookOptions.Add(
                ConfigurationOptionsMapper.CreateOption(rootData.ShowTicksGrid, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookShowTicksGrid)
            );
            orderBookOptions.Add(
                ConfigurationOptionsMapper.CreateOption(rootData.ThousandsReduction, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookThousandsReduction)
            );
            orderBookOptions.Add(
                ConfigurationOptionsMapper.CreateOption(rootData.DollarMode, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookDollarMode)
            );
            orderBookOptions.Add(
                ConfigurationOptionsMapper.CreateOption(rootData.ShowRuler, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookShowRuler)
            );
            orderBookOptions.Add(
                ConfigurationOptionsMapper.CreateOption(rootData.ShowGrid, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookShowGrid)
            );
            orderBookOptions.Add(
                ConfigurationOptionsMapper.CreateOption(rootData.TicksShape, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookTicksShape)
            );
            orderBookOptions.Add(
                ConfigurationOptionsMapper.CreateOption(rootData.ClusterFillStyle, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookClusterFillStyle)
            );
            orderBookOptions.Add(
                ConfigurationOptionsMapper.CreateOption(rootData.FontSize, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookFontSize)
            );
            orderBookOptions.Add(
                ConfigurationOptionsMapper.CreateOption(rootData.TicksFontSize, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookTicksFontSize)
            );
            orderBookOptions.Add(
                ConfigurationOptionsMapper.CreateOption(rootData.UseDynamicStep, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookUseDynamicStep)
            );
            orderBookOptions.Add(
                ConfigurationOptionsMapper.CreateOption(rootData.BaseDynamicStep, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookBaseDynamicStep)
            );
            orderBookOptions.Add(
                ConfigurationOptionsMapper.CreateOption(rootData.DynamicStepChange, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookDynamicStepChange)
            );
            orderBookOptions.Add(
                ConfigurationOptionsMapper.CreateOption(rootData.InvertPriceStepChange, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookInvertPriceStepChange)
            );
        }

        // Map StopOrdersData
        if (OrderBookStopOrders is { } stopOrdersData)
        {
            // Stop orders give seven options, always in this order; a missing key inside the
            // section still yields an option carrying the property's default value.
            orderBookOptions.Add(
                ConfigurationOptionsMapper.CreateOption(stopOrdersData.StopLimitRange, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookStopLimitRange)
            );
            orderBookOptions.Add(
                ConfigurationOptionsMapper.CreateOption(stopOrdersData.DensityChangePlaceMarketOrderPercent, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookDensityChangePlaceMarketOrderPercent)
            );
            orderBookOptions.Add(
                ConfigurationOptionsMapper.CreateOption(stopOrdersData.DensityChangeSignalPercent, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookDensityChangeSignalPercent)
            );
            orderBookOptions.Add(
                ConfigurationOptionsMapper.CreateOption(stopOrdersData.UseAutoSl, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookUseAutoSl)
            );
            orderBookOptions.Add(
                ConfigurationOptionsMapper.CreateOption(stopOrdersData.UseAutoTp, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookUseAutoTp)
            );
            orderBookOptions.Add(
                ConfigurationOptionsMapper.CreateOption(stopOrdersData.AutoSlRangePercent, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookAutoSlRangePercent)
            );
            orderBookOptions.Add(
                ConfigurationOptionsMapper.CreateOption(stopOrdersData.AutoTpRangePercent, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookAutoTpRangePercent)
            );
        }

        // Map GenericPresetData
        if (OrderBookGenericPreset is { } genericPresetData)
        {
            // Map GenericVolumes
            if (genericPresetData.Volumes is { } genericVolumes)
            {
                // Volumes map one to one, with each property paired to the OptionType of the same
                // stem, giving seven options.
                orderBookOptions.Add(
                    ConfigurationOptionsMapper.CreateOption(genericVolumes.BaseValueMultiplier, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookBaseValueMultiplier)
                );
                orderBookOptions.Add(
                    ConfigurationOptionsMapper.CreateOption(genericVolumes.FillVolumeMultiplier, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookFillVolumeMultiplier)
                );
                orderBookOptions.Add(
                    ConfigurationOptionsMapper.CreateOption(genericVolumes.LargeVolumeMultiplier, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookLargeVolumeMultiplier)
                );
                orderBookOptions.Add(
                    ConfigurationOptionsMapper.CreateOption(genericVolumes.ExtraLargeVolumeMultiplier, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookExtraLargeVolumeMultiplier)
                );
                orderBookOptions.Add(
                    ConfigurationOptionsMapper.CreateOption(genericVolumes.BaseValueChangeStep, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookBaseValueChangeStep)
                );
                orderBookOptions.Add(
                    ConfigurationOptionsMapper.CreateOption(genericVolumes.UseBaseValueChangeStepRounding, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookUseBaseValueChangeStepRounding)
                );
                orderBookOptions.Add(
                    ConfigurationOptionsMapper.CreateOption(genericVolumes.BaseValueMultiplierChangeStep, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookBaseValueMultiplierChangeStep)
                );
            }

            // Map GenericCluster
            if (genericPresetData.Cluster is { } genericCluster)
            {
                // Cluster settings get OptionType names with a Cluster prefix, because the volumes
                // part above also has a FillVolumeMultiplier and the two must stay distinct
                // options.
                orderBookOptions.Add(
                    ConfigurationOptionsMapper.CreateOption(genericCluster.FillVolumeMultiplier, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookClusterFillVolumeMultiplier)
                );
                orderBookOptions.Add(
                    ConfigurationOptionsMapper.CreateOption(genericCluster.VisibleVolumeMultiplier, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookClusterVisibleVolumeMultiplier)
                );
                orderBookOptions.Add(
                    ConfigurationOptionsMapper.CreateOption(genericCluster.TimeInterval, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookClusterTimeInterval)
                );
            }

            // Map GenericTicks
            if (genericPresetData.Ticks is { } genericTicks)
            {
                // The tick options carry Tick in their OptionType names to keep them apart from
                // the cluster's VisibleVolumeMultiplier. They are added in the order visible,
                // summation period, filtered, which differs from the property order in the ticks
                // class.
                orderBookOptions.Add(
                    ConfigurationOptionsMapper.CreateOption(genericTicks.VisibleVolumeMultiplier, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookVisibleTickVolumeMultiplier)
                );
                orderBookOptions.Add(
                    ConfigurationOptionsMapper.CreateOption(genericTicks.SummationPeriod, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookTickSummationPeriod)
                );
                orderBookOptions.Add(
                    ConfigurationOptionsMapper.CreateOption(genericTicks.FilteredVolumeMultiplier, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookFilteredTickVolumeMultiplier)
                );
            }

            // Map GeneratedPreset
            if (genericPresetData.GeneratedPresetDTO is { } generatedPreset)
            {
                // The generated preset contributes two options, the klines limit and the math
                // type.
                orderBookOptions.Add(
                    ConfigurationOptionsMapper.CreateOption(generatedPreset.KlinesLimit, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookKlinesLimit)
                );
                orderBookOptions.Add(
                    ConfigurationOptionsMapper.CreateOption(generatedPreset.GeneratedPresetMathType, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookGeneratedPresetMathType)
                );
            }

            // Map UsdQuantities
            if (genericPresetData.UsdQuantities is { } usdQuantities)
            {
                // The five USD quantity fields collapse into one option holding a single
                // TradeQuantitiesDTO, with UsdQuantity1 copied to Quantity1 and so on. A reader of
                // the new format therefore finds all five values in one entry.
                orderBookOptions.Add(
                    ConfigurationOptionsMapper.CreateOption(new TradeQuantitiesDTO
                    {
                        Quantity1 = usdQuantities.UsdQuantity1,
                        Quantity2 = usdQuantities.UsdQuantity2,
                        Quantity3 = usdQuantities.UsdQuantity3,
                        Quantity4 = usdQuantities.UsdQuantity4,
                        Quantity5 = usdQuantities.UsdQuantity5
                    }, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookUsdQuantities)
                );
            }


            //Cascade Orders
            if (genericPresetData.OrderBookCascadeOrders?.Count > 0)
            {
                // The guard above compares a nullable int, and null > 0 is false. So both a
                // missing cascade_orders list and an empty one add no option, rather than an
                // option holding an empty list. Each legacy order is projected field by field; two
                // legacy orders become a two-element list.
                var cascadeOrders = genericPresetData.OrderBookCascadeOrders
                    .Select(c => new OrderBookCascadeOrderDTO
                    {
                        Quantity = c.Quantity,
                        Distance = c.Distance,
                        HasCustomQuantity = c.HasCustomQuantity,
                        TradingQuantityType = c.TradingQuantityType
                    }).ToList();

                // The whole cascade list is stored as one option, not one option per order.
                orderBookOptions.Add(
                    ConfigurationOptionsMapper.CreateOption(cascadeOrders, ApplicationCore.Primitives.Enums.Configuration.OptionType.OrderBookCascadeOrders)
                );
            }
        }

        // Only OrderBookOptions is set here; any other member of the result keeps its own default.
        return new OrderBookConfigurationDTO
        {
            OrderBookOptions = orderBookOptions
        };
    }
}
