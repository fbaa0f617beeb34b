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
        /// Set kinds asked for when instruments are opened (two order books and a chart, or one of
        /// each) and the row/column arrangements the dock layout places them in.
        /// </summary>
        PreferOrderBook,
        PreferChart,
        /// <summary>
        /// The integration opener (an order book form with a chart) and the aggregated-pair sets ask
        /// for these names; the set builder knows them as PreferChart and PreferOrderBook.
        /// </summary>
        FormAndChart = PreferChart,
        Chart = PreferChart,
        OrderBook = PreferOrderBook,
        Row = PreferChart + 1,
        Column,
        Horizontal,
        Vertical
    }
}
