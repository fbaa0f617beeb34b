namespace JalbeDex.Presentation.Controls.OrderBook.TradeTicksPlot;

/// <summary>
/// The trade ticks renderer's log messages, written from their names.
/// </summary>
internal static class TradeTicksRendererStrings
{
    /// <summary>
    /// Fixed English texts, not read through the localizer, so log messages read the same in every
    /// language.
    /// </summary>
    public static string GetXPosOrYPosOrTradeTickSortLog => "Getting a trade tick's position or sorting the trade ticks failed";
    public static string TradeTickStackSortValueIsNull => "A trade tick stack's sort value is null";
    public static string TradeTickIsNull => "A trade tick is null";
    public static string LoopingThroughTheCollectionLog => "Looping through the trade ticks failed";
    public static string RenderingTheLineLog => "Rendering the trade ticks line failed";
    public static string RenderingTheTradeTickLog => "Rendering a trade tick failed";
}
