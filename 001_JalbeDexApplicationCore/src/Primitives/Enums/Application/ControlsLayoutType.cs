namespace JalbeDex.ApplicationCore.Primitives.Enums.Application
{
    /// <summary>
    /// TopTopBottom is 0 and is the value of default(ControlsLayoutType).
    /// </summary>
    public enum ControlsLayoutType
    {
        TopTopBottom,
        TopBottom,
        /// <summary>
        /// Set kinds asked for when instruments are opened: two order books and a chart, or one of
        /// each.
        /// </summary>
        PreferOrderBook,
        PreferChart,
        /// <summary>
        /// Other names callers use for the same two sets: the integration opener (an order book
        /// form with a chart) and the aggregated-pair sets ask for them, and the dock layout and
        /// layout strategy arrange them, as a row (the two order books side by side, the chart below)
        /// or a column (the chart below the order book).
        /// </summary>
        FormAndChart = PreferChart,
        Chart = PreferChart,
        OrderBook = PreferOrderBook,
        Row = PreferOrderBook,
        Column = PreferChart,
        Horizontal = PreferOrderBook,
        Vertical = PreferChart
    }
}
