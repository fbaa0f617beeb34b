/*
 * One map row, holding its columns keyed by DensitySizeType, so there is at most one column per
 * size.
 */
using System.Collections.Concurrent;
using JalbeDex.ApplicationCore.Primitives.Enums.Screener;

namespace JalbeDex.Presentation.Controls.Screener.ScreenerMap;

public class DisplayedScreenerMapRow
{
    public ConcurrentDictionary<DensitySizeType, DisplayedScreenerMapColumn> DisplayedColumns = new();
}
