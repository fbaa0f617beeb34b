using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.UseCases.Heatmap.HeatmapGetDensitiesSnapshot;
using JalbeDex.DataAccessLayer.Factories;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Tools;

public static class HeatmapServiceFactoryMcpExtensions
{
    private const int SnapshotPageSize = 500;

    /// <summary>
    /// All heatmap densities of the window, read page by page from the exchange's heatmap service (the one the chart's
    /// Heatmap indicator reads). A failed page throws with the service's message.
    /// </summary>
    public static async Task<DensityList> GetDensitiesSnapshotAsync(
        this IHeatmapServiceFactory heatmapServiceFactory,
        HeatmapGetDensitiesSnapshotInput input)
    {
        var service = heatmapServiceFactory.Get(input.Exchange, input.CurrencyPair.MarketType);
        var records = new List<DensityRecord>();
        var parameters = new HeatmapSnapshotParams
        {
            Pair = input.CurrencyPair.Symbol,
            StartTime = input.StartUtc,
            EndTime = input.EndUtc,
            MinimalVolume = input.MinVolume,
            PageSize = SnapshotPageSize,
        };
        while (true)
        {
            var page = (await service.GetHeatmapSnapshotAsync(parameters).ConfigureAwait(false))
                .Match(list => list, error => throw new InvalidOperationException(error));
            records.AddRange(page.Records);
            // The service's cursor stays empty on the last page.
            if (page.NextAfterTime == default && page.NextAfterPrice == 0)
                return new DensityList
                {
                    Pair = parameters.Pair,
                    StartTime = input.StartUtc,
                    EndTime = input.EndUtc,
                    PageSize = SnapshotPageSize,
                    Records = records.ToArray(),
                };
            parameters.AfterTime = page.NextAfterTime;
            parameters.AfterPrice = page.NextAfterPrice;
        }
    }
}
