using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Volume;
using JalbeDex.ApplicationCore.Utilities;
namespace JalbeDex.Presentation.ViewModels.Configuration.OrderBook;

internal static class OrderBookVolumeThresholdRowUiHelper
{
    internal static void ToggleInputMode(
        OrderBookVolumeThresholdSetting setting,
        ResolvedVolumeThreshold effective,
        ResolvedVolumeThreshold baseEffective)
    {
        // Cycles percent, then dollar, then lot, then back to percent; an unknown mode restarts at
        // percent.
        var next = effective.InputMode switch
        {
            OrderBookVolumeInputMode.PercentOfBase => OrderBookVolumeInputMode.Dollar,
            OrderBookVolumeInputMode.Dollar => OrderBookVolumeInputMode.Lot,
            OrderBookVolumeInputMode.Lot => OrderBookVolumeInputMode.PercentOfBase,
            _ => OrderBookVolumeInputMode.PercentOfBase
        };

        // A mode equal to the inherited one is stored as null so the setting keeps following the
        // fallback instead of pinning a copy of it.
        setting.InputMode = next == baseEffective.InputMode ? null : next;
    }

    /// <summary>
    /// Any mode other than fiat or lot shows the percent sign.
    /// </summary>
    internal static string GetModeToggleText(OrderBookVolumeInputMode mode) => mode switch
    {
        OrderBookVolumeInputMode.Dollar => "$",
        OrderBookVolumeInputMode.Lot => "Lot",
        _ => "%"
    };
}
