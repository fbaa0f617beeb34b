/*
 * Supplies only the Spot market and Aster exchange values to BaseHeatmapService. Because it
 * inherits the base query, MinimalVolume is still sent for spot requests.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Base;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Aster;

public class AsterSpotHeatmapService : BaseHeatmapService
{
    public AsterSpotHeatmapService(HttpClient httpClient) : base(httpClient) { }

    public override MarketType ServiceMarket => MarketType.Spot;

    public override CommonExchangeType ServiceExchange => CommonExchangeType.Aster;
}
