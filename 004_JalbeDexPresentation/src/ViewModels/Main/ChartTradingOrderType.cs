namespace JalbeDex.Presentation.ViewModels.Main
{
    /// <summary>
    /// Kind of order the chart's trading panel places.
    /// </summary>
    public enum ChartTradingOrderType
    {
        Limit,
        Market,
        Conditional
    }
}
