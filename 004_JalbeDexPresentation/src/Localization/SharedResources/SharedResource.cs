namespace JalbeDex.Presentation.Localization.SharedResources;

/// <summary>
/// Texts of the chart's date-range labels and interpolation errors.
/// </summary>
public static class SharedResource
{
    /// <summary>
    /// Unit words carry no leading space. "day" and "days" are separate so callers can choose by
    /// count.
    /// </summary>
    public static string ContextDataChartDateTimeExtensionsMin => "min";
    public static string ContextDataChartDateTimeExtensionsHour => "h";
    public static string ContextDataChartDateTimeExtensionsDay => "day";
    public static string ContextDataChartDateTimeExtensionsDays => "days";
    /// <summary>
    /// Message for interpolation inputs whose arrays differ in length.
    /// </summary>
    public static string ContextDataChartCubicInterpolationSplineInterpolationRequiresEqualLengthArrays => "Spline interpolation requires arrays of equal length";
}
