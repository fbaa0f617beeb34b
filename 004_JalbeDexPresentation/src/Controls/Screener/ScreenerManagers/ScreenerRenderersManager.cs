/*
 * Lazily builds the screener map drag handler and renderer from one adapter and one processors
 * manager. The renderer's factory reads the handler's Lazy value, so the renderer receives the
 * same handler instance that ScreenerMapDraggablePlotHandler exposes, whichever property is read
 * first. Both are given the processors manager's single processor.
 */
using System;
using JalbeDex.Presentation.Controls.Screener.ScreenerBase;
using JalbeDex.Presentation.Controls.Screener.ScreenerMap;
using JalbeDex.Presentation.Controls.Screener.ScreenerServices;

namespace JalbeDex.Presentation.Controls.Screener.ScreenerManagers;

public class ScreenerRenderersManager
{
    private readonly Lazy<ScreenerMapRenderer> _screenerMapRenderer;
    private readonly Lazy<ScreenerMapDraggablePlotHandler> screenerMapDraggablePlotHandler;

    public ScreenerRenderersManager(
        ScreenerAdapter screenerAdapter,
        ScreenerProcessorsManager screenerProcessorsManager
    )
    {
        screenerMapDraggablePlotHandler = new(() => new ScreenerMapDraggablePlotHandler(screenerAdapter, screenerProcessorsManager.ScreenerMapProcessor));
        _screenerMapRenderer = new(() => new ScreenerMapRenderer(screenerAdapter, screenerProcessorsManager.ScreenerMapProcessor, screenerMapDraggablePlotHandler.Value));
    }

    public ScreenerMapRenderer ScreenerMapRenderer => _screenerMapRenderer.Value;
    public ScreenerMapDraggablePlotHandler ScreenerMapDraggablePlotHandler => screenerMapDraggablePlotHandler.Value;
}
