/*
 * Supplies only the Futures market and Aster exchange values to BaseHeatmapService, which does all
 * request building, sending, parsing and error mapping for it.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Base;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Aster;

public class AsterFuturesHeatmapService : BaseHeatmapService
{
    public AsterFuturesHeatmapService(HttpClient httpClient) : base(httpClient) { }

    public override MarketType ServiceMarket => MarketType.Futures;

    public override CommonExchangeType ServiceExchange => CommonExchangeType.Aster;
}
