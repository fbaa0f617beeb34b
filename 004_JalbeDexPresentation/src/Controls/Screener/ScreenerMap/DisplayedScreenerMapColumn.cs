/*
 * Groups the densities of one map column: a concurrent dictionary keyed by ScreenerKey, plus the
 * single density that the hit test reads.
 */
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Primitives.Models.Screener;
using System.Collections.Concurrent;

namespace JalbeDex.Presentation.Controls.Screener.ScreenerMap;

public class DisplayedScreenerMapColumn
{
    public ConcurrentDictionary<ScreenerKey, DisplayedScreenerDensity> ScreenerDisplayedDensities = new();
    public required DisplayedScreenerDensity DisplayedScreenerDensity { get; set; }
}
