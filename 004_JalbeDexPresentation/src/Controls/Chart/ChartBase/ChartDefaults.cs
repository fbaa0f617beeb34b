namespace JalbeDex.Presentation.Controls.Chart.ChartBase;

/// <summary>
/// Fixed values of the chart.
/// </summary>
public static class ChartDefaults
{
    /// <summary>
    /// Folder under the user's pictures that chart screenshots are saved to.
    /// </summary>
    public const string SaveScreenShotFolderName = "JalbeDex";
}
