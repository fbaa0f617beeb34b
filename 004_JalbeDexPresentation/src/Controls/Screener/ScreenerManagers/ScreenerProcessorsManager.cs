/*
 * Creates one ScreenerMapProcessor for the adapter on first access and returns that same instance
 * afterwards, so the renderer and the drag handler share it.
 */
using System;
using JalbeDex.Presentation.Controls.Screener.ScreenerBase;
using JalbeDex.Presentation.Controls.Screener.ScreenerMap;

namespace JalbeDex.Presentation.Controls.Screener.ScreenerManagers;

public class ScreenerProcessorsManager(
    ScreenerAdapter screenerAdapter
)
{
    private readonly Lazy<ScreenerMapProcessor> _screenerMapProcessor = new(() => new ScreenerMapProcessor(screenerAdapter));

    public ScreenerMapProcessor ScreenerMapProcessor => _screenerMapProcessor.Value;
}
