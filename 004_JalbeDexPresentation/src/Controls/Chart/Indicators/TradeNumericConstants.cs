namespace JalbeDex.Presentation.Controls.Chart.Indicators;

/// <summary>
/// Number formats of the NATR board's values.
/// </summary>
public static class TradeNumericConstants
{
    /// <summary>
    /// Two decimal places, as in "2.35".
    /// </summary>
    public const string FormatToPrice = "0.00";

    /// <summary>
    /// Three decimal places, as in "1.250".
    /// </summary>
    public const string FormatQuantity3Digits = "0.000";
}
