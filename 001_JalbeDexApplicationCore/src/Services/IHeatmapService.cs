/*
 * Fetches a heatmap snapshot for the service's own exchange and market. The result is a OneOf
 * holding either a DensityList or a string.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using System.Threading.Tasks;
using OneOf;

namespace JalbeDex.ApplicationCore.Services;

public interface IHeatmapService
{
    MarketType ServiceMarket { get; }
    CommonExchangeType ServiceExchange { get; }

    Task<OneOf<DensityList, string>> GetHeatmapSnapshotAsync(HeatmapSnapshotParams parameters);
}
