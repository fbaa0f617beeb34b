namespace JalbeDex.Presentation.Controls.Chart.ChartBase
{
    /// <summary>
    /// Fixed colours of the chart markers, independent of the theme.
    /// </summary>
    public static class FiestaGradient
    {
        public static GradientColor CloseDark { get; } = new(ScottPlot.Color.FromHex("#C62828"));
    }

    public sealed record GradientColor(ScottPlot.Color Color);
}
