using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Drawings;
using JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Tools;

/// <summary>
/// The reading_autolevel replies (JalbeDexMcpToolHandlers.RsiSnapshotAndAutoLevelReads.cs): its strength filters, then the snapshots of
/// get_auto_levels (JalbeDexMcpToolHandlers.AutoLevelsAndProjections.cs) for stored and computed levels.
/// </summary>
public sealed partial class JalbeDexMcpToolHandlers
{
    // Source of the empty reply when no levels are stored and no chart source was given to compute them.
    private const string EmptyResponseInfo = "none";

    private static AutoLevelsSnapshotDto CreateAutoLevelsSnapshotDto(
        CurrencyPair pair, CommonExchangeType exchange, MarketType market,
        IReadOnlyList<GenericLevel> levels, string side, bool strengthDirectionOnly,
        decimal? strengthMin, decimal? strengthMax, int maxLevels)
    {
        // Direction-only keeps the levels whose strength is neither 0.0 nor 0.8; the bounds are inclusive.
        var kept = levels.Where(l =>
            (!strengthDirectionOnly || (l.Strength != 0.0 && l.Strength != 0.8))
            && (!strengthMin.HasValue || (decimal)l.Strength >= strengthMin.Value)
            && (!strengthMax.HasValue || (decimal)l.Strength <= strengthMax.Value))
            .ToList();
        return BuildCachedLevelsSnapshot(pair, exchange, market, kept, side, false, null, null, maxLevels);
    }

    private static AutoLevelsSnapshotDto CreateAutoLevelsSnapshotDto(
        CurrencyPair pair, CommonExchangeType exchange, MarketType market,
        IReadOnlyList<AutoLevelDescriptor> levels, string side, bool strengthDirectionOnly,
        decimal? strengthMin, decimal? strengthMax, int maxLevels, string source, int klinesCount)
    {
        // A computed level's strength is its score; direction-only and the bounds read it as above.
        var kept = levels.Where(l =>
            (!strengthDirectionOnly || (l.Score != 0.0 && l.Score != 0.8))
            && (!strengthMin.HasValue || (decimal)l.Score >= strengthMin.Value)
            && (!strengthMax.HasValue || (decimal)l.Score <= strengthMax.Value))
            .ToList();
        return BuildComputedLevelsSnapshot(pair, exchange, market, kept, side, null, null, maxLevels, source, klinesCount);
    }
}
