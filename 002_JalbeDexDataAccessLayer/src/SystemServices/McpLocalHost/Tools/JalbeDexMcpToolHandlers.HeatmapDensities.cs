using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Tools;

/// <summary>
/// Rows of get_heatmap_densities (JalbeDexMcpToolHandlers.cs).
/// </summary>
public sealed partial class JalbeDexMcpToolHandlers
{
    /// <summary>
    /// The density's side in the buy/sell words of the heatmap tools: a bid is a buy, an ask a sell.
    /// </summary>
    private static string EffectiveSide(DensityRecord record)
    {
        var side = record.Side.Trim().ToLowerInvariant();
        return side is McpDensitySide.Bid or McpDensitySide.Buy ? McpDensitySide.Buy
            : side is McpDensitySide.Ask or McpDensitySide.Sell ? McpDensitySide.Sell
            : side;
    }

    private static HeatmapDensityDto MapDensityRecord(DensityRecord record) => new()
    {
        Side = EffectiveSide(record),
        Price = record.Price,
        Volume = record.Volume,
        StartTimeUtc = record.StartTime,
        EndTimeUtc = record.EndTime,
    };
}
