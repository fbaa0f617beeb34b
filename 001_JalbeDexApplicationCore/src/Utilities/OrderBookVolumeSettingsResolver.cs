/*
 * Resolves the settings for one order book volume threshold field by checking three layers in
 * turn: preset, then market, then global. For each property it takes the first non-null value it
 * finds. ResolveThreshold runs four private resolvers, one each for input mode, percent, dollar
 * and lot, and packs their results into a ResolvedVolumeThreshold. Because each property resolves
 * on its own, the result can mix layers, for example percent from the preset and dollar from
 * global. When no layer sets a value, the numeric properties use per-field defaults from
 * OrderBookVolumeDefaults.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Volume;

namespace JalbeDex.ApplicationCore.Utilities;

public sealed class OrderBookVolumeSettingsResolver
{
    /// <summary>
    /// Preset and market may be null and are then skipped, but global must be non-null. For
    /// example, if the preset Percent is null, the market Percent is 5 and the global Percent is
    /// 10, the resolved percent is 5.
    /// </summary>
    public ResolvedVolumeThreshold ResolveThreshold(OrderBookVolumeThresholdField field, OrderBookVolumeSettings? preset, OrderBookVolumeSettings? market, OrderBookVolumeSettings global)
    {
        var mode = ResolveInputMode(field, preset, market, global);
        var percent = ResolvePercent(field, preset, market, global);
        var dollar = ResolveDollar(field, preset, market, global);
        var lot = ResolveLot(field, preset, market, global);
        return new ResolvedVolumeThreshold(mode, percent, dollar, lot);
    }

    /// <summary>
    /// Unlike the numeric resolvers, input mode has no per-field default. When all three layers
    /// leave it null, it becomes default(OrderBookVolumeInputMode), which is the enum's zero value.
    /// </summary>
    private static OrderBookVolumeInputMode ResolveInputMode(OrderBookVolumeThresholdField field, OrderBookVolumeSettings? preset, OrderBookVolumeSettings? market, OrderBookVolumeSettings global)
    {
        return preset?.Get(field).InputMode
            ?? market?.Get(field).InputMode
            ?? global.Get(field).InputMode
            ?? default;
    }

    private static decimal ResolvePercent(OrderBookVolumeThresholdField field, OrderBookVolumeSettings? preset, OrderBookVolumeSettings? market, OrderBookVolumeSettings global)
    {
        return preset?.Get(field).Percent
            ?? market?.Get(field).Percent
            ?? global.Get(field).Percent
            ?? OrderBookVolumeDefaults.GetPercent(field);
    }

    private static decimal ResolveDollar(OrderBookVolumeThresholdField field, OrderBookVolumeSettings? preset, OrderBookVolumeSettings? market, OrderBookVolumeSettings global)
    {
        return preset?.Get(field).Dollar
            ?? market?.Get(field).Dollar
            ?? global.Get(field).Dollar
            ?? OrderBookVolumeDefaults.GetDollar(field);
    }

    private static decimal ResolveLot(OrderBookVolumeThresholdField field, OrderBookVolumeSettings? preset, OrderBookVolumeSettings? market, OrderBookVolumeSettings global)
    {
        return preset?.Get(field).Lot
            ?? market?.Get(field).Lot
            ?? global.Get(field).Lot
            ?? OrderBookVolumeDefaults.GetLot(field);
    }
}
