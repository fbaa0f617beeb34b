namespace JalbeDex.Presentation.Controls.Chart.ChartState
{
    /// <summary>
    /// Immutable snapshot of the chart's horizontal view — how many candles are
    /// visible, how many are scrolled beyond the latest candle (rightOffset),
    /// and the raw X-axis fraction boundaries (leftFrac/rightFrac).
    ///
    /// See also: <see cref="YViewFracs"/> for the vertical counterpart.
    /// </summary>
    public readonly struct XViewState(int visibleCount, int rightOffset, double leftFrac, double rightFrac)
    {
        /// <summary>Number of candles visible across the chart at the time of capture.</summary>
        public int VisibleCount { get; } = visibleCount;

        /// <summary>How many candles the chart's right boundary sits beyond the latest candle.</summary>
        public int RightOffset { get; } = rightOffset;

        /// <summary>Left-boundary X-axis fraction.</summary>
        public double LeftFrac { get; } = leftFrac;

        /// <summary>Right-boundary X-axis fraction.</summary>
        public double RightFrac { get; } = rightFrac;
    }
}
