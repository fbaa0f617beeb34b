/*
 * Contract to push one screener update into a chart view, given as a force list and a normal list.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Screener;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Screener;

public interface IScreenerChartRefreshService
{
    void RefreshUpdate((IEnumerable<ScreenerUpdate> ForceList, IEnumerable<ScreenerUpdate> NormalList) update);
}
