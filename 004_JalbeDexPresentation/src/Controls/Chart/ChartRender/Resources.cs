namespace JalbeDex.Presentation.Controls.Chart.ChartRender;

/// <summary>
/// Label texts of the screener density levels drawn on the chart.
/// </summary>
internal static class Resources
{
    public static string Chart_Plottables_Price => "Price:";
    public static string Chart_RibbonItems_Volume => "Volume:";
    public static string Chart_Plottables_OnTheLevel => "On the level:";
    public static string Chart_Plottables_DensityErosionTime => "Erosion time:";
    public static string Chart_Plottables_Volatility => "Volatility:";
    public static string Chart_Plottables_TimeHours => "h";
    public static string Chart_Plottables_TimeMinutes => "m";
    public static string Chart_Plottables_TimeSeconds => "s";
    public static string Chart_Plottables_BillionUnits => "B";
    public static string Chart_Plottables_MillionUnits => "M";
    public static string Chart_Plottables_ThousandUnits => "K";
}
