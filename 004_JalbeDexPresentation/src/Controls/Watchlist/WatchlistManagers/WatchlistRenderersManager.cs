/*
 * Owns the watchlist's rendering objects and builds them lazily as one shared graph. A single
 * renderer pack and the single processor from the processors manager feed the row selector; the
 * selector and pack feed the drag handler; all of these feed the renderer. Reading
 * WatchlistRenderer therefore creates everything below it, and the base-class properties expose
 * the same instances under their spreadsheet types.
 */
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetManagers;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetPlot;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetServices;
using JalbeDex.Presentation.Controls.Watchlist.WatchlistBase;
using JalbeDex.Presentation.Controls.Watchlist.WatchlistPlot;
using JalbeDex.Presentation.Controls.Watchlist.WatchlistServices;
using ScottPlot;

namespace JalbeDex.Presentation.Controls.Watchlist.WatchlistManagers;

public class WatchlistRenderersManager : SpreadsheetRenderersManager
{
    private readonly Lazy<SpreadsheetRendererPack> _spreadsheetRendererPack;

    private readonly Lazy<WatchlistRenderer> _watchlistRenderer;
    private readonly Lazy<WatchlistDraggablePlotHandler> _watchlistDraggablePlotHandler;
    private readonly Lazy<WatchlistRowSelector> _watchlistRowSelector;

    public WatchlistRenderersManager(WatchlistAdapter spreadsheetAdapter,
                                     WatchlistProcessorsManager watchlistProcessorsManager)
    {
        // One pack instance is reused by every component built below, so row height and other pack
        // state agree across the selector, drag handler and renderer.
        _spreadsheetRendererPack = new Lazy<SpreadsheetRendererPack>(() => new SpreadsheetRendererPack());

        // Each factory reads the Lazy fields it depends on, so whichever component is requested
        // first triggers creation of its dependencies in order, and each is created once.
        _watchlistRowSelector = new Lazy<WatchlistRowSelector>(()
                                                                   => new WatchlistRowSelector(spreadsheetAdapter,
                                                                     watchlistProcessorsManager.WatchlistProcessor,
                                                                     _spreadsheetRendererPack.Value));

        _watchlistDraggablePlotHandler = new Lazy<WatchlistDraggablePlotHandler>(()
                                                                                     => new WatchlistDraggablePlotHandler(spreadsheetAdapter,
                                                                                       watchlistProcessorsManager.WatchlistProcessor,
                                                                                       _watchlistRowSelector.Value,
                                                                                       _spreadsheetRendererPack.Value));

        _watchlistRenderer = new Lazy<WatchlistRenderer>(()
                                                             => new WatchlistRenderer(spreadsheetAdapter,
                                                               watchlistProcessorsManager.WatchlistProcessor,
                                                               _watchlistDraggablePlotHandler.Value,
                                                               _watchlistRowSelector.Value,
                                                               _spreadsheetRendererPack.Value));
    }

    public override IPlottable SpreadsheetRenderer => WatchlistRenderer;
    public WatchlistRenderer WatchlistRenderer => _watchlistRenderer.Value;
    public override SpreadsheetDraggablePlotHandler SpreadsheetDraggablePlotHandler => _watchlistDraggablePlotHandler.Value;
    /// <summary>
    /// The override narrows the return type to WatchlistRowSelector and returns the same instance
    /// the drag handler and renderer received.
    /// </summary>
    public override WatchlistRowSelector BaseSpreadsheetRowSelector => _watchlistRowSelector.Value;
    public override SpreadsheetRendererPack SpreadsheetRendererPack => _spreadsheetRendererPack.Value;

    public override void Invalidate()
    {
        // Invalidating goes only to the pack, which creates it if nothing has asked for it yet.
        SpreadsheetRendererPack.Invalidate();
    }
}
