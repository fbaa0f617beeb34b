using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;

namespace JalbeDex.Presentation.Controls.Chart.ChartRender;

/// <summary>
/// Texts of the chart's order and position labels.
/// </summary>
internal static class PriceFormatter
{
    /// <summary>
    /// The order type as a short label (or its name when labels are not shortened), and whether
    /// the amount is positive, which decides if the notional pill is shown.
    /// </summary>
    public static (string shortLabel, bool hasPositiveAmount) GetOrderShortLabel(CommonOrderType type, decimal amount, bool isShortened)
    {
        var label = type switch
        {
            CommonOrderType.Limit or CommonOrderType.LimitMaker or CommonOrderType.PostOnly => "L",
            CommonOrderType.Market => "M",
            CommonOrderType.StopMarket or CommonOrderType.StopLimit or CommonOrderType.Stop => "S",
            CommonOrderType.TakeProfitMarket or CommonOrderType.TakeProfitLimit => "TP",
            CommonOrderType.StopLossMarket or CommonOrderType.StopLossLimit => "SL",
            CommonOrderType.TrailingStopMarket or CommonOrderType.TrailingStopLimit => "TS",
            _ => type.ToString()
        };

        return (isShortened ? label : type.ToString(), amount > 0);
    }

    /// <summary>
    /// A notional value with two decimals, reduced to K, M or B from a thousand up.
    /// </summary>
    public static string GetPrice(double value) => PlotUtilities.GetQuantityText((decimal)value, true, 2);
}

/// <summary>
/// Symbols joined into the order and position labels.
/// </summary>
internal static class SymbolNames
{
    public const string NUSD = " USD";
    public const string UpDown = " | ";
    public const string LongPos = "Long";
    public const string ShortPos = "Short";
    public const string Percent = "%";
    public const string TriangleUp = "▲";
    public const string TriangleDown = "▼";
}
