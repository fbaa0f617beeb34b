namespace JalbeDex.Presentation.Controls.OrderBook.TradeTicksPlot;

/// <summary>
/// String table of the trade ticks renderer's log messages. Its texts are held nowhere in the
/// sources, so each member is declared with no text behind it.
/// </summary>
internal static class TradeTicksRendererStrings
{
    public static string GetXPosOrYPosOrTradeTickSortLog => string.Empty;
    public static string TradeTickStackSortValueIsNull => string.Empty;
    public static string TradeTickIsNull => string.Empty;
    public static string LoopingThroughTheCollectionLog => string.Empty;
    public static string RenderingTheLineLog => string.Empty;
    public static string RenderingTheTradeTickLog => string.Empty;
}
