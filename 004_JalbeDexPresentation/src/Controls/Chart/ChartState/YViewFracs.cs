namespace JalbeDex.Presentation.Controls.Chart.ChartState
{
    /// <summary>
    /// Immutable snapshot of the chart's vertical view — the Y-axis fraction
    /// boundaries (topFrac/bottomFrac) at capture-time.
    ///
    /// See also: <see cref="XViewState"/> for the horizontal counterpart.
    /// </summary>
    public readonly struct YViewFracs(double topFrac, double bottomFrac)
    {
        /// <summary>Top-boundary Y-axis fraction.</summary>
        public double TopFrac { get; } = topFrac;

        /// <summary>Bottom-boundary Y-axis fraction.</summary>
        public double BottomFrac { get; } = bottomFrac;
    }
}
