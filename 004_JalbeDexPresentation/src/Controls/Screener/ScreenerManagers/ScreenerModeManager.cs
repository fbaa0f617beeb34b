using JalbeDex.ApplicationCore.Primitives.Enums.Screener;
using JalbeDex.Presentation.Controls.Screener.ScreenerBase;

namespace JalbeDex.Presentation.Controls.Screener.ScreenerManagers;

public class ScreenerModeManager(
    WpfScreenerControl parent,
    ScreenerAdapter adapter,
    ScreenerRenderersManager screenerRenderersManager
)
{
    private readonly WpfScreenerControl _parent = parent;
    private readonly ScreenerAdapter _adapter = adapter;
    private readonly ScreenerRenderersManager _screenerRenderersManager = screenerRenderersManager;

    /// <summary>
    /// The container is emptied first so the control is never the child of two parents. A mode
    /// other than Default leaves the container empty.
    /// </summary>
    public void ChangeMode(ScreenerMode mode)
    {
        _parent.ScreenerModeContainer.Child = null;

        if (mode is ScreenerMode.Default)
        {
            _parent.ScreenerModeContainer.Child = _parent.ScreenerMapWpfPlot;
            // The drag handler is inserted before the renderer is attached, so hover state can be
            // read during the first render.
            _parent.ScreenerMapWpfPlot.BaseScreenerInteraction.InsertPlotHandler(_screenerRenderersManager.ScreenerMapDraggablePlotHandler);
            _parent.ScreenerMapWpfPlot.UpdatePlottables(_screenerRenderersManager.ScreenerMapRenderer);
        }
    }
}
