/*
 * Registers the HyperLiquid futures variant of the shared heatmap service: the HttpClient goes
 * straight to BaseHeatmapService, and only the market and exchange identity properties are
 * overridden here.
 */
using System.Net.Http;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Base;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.HyperLiquid
{
    public class HyperLiquidFuturesHeatmapService : BaseHeatmapService
    {
        // CONSTRUCTOR
        public HyperLiquidFuturesHeatmapService(HttpClient httpClient) : base(httpClient)
        {

        }

        // INITIALIZER
        public override MarketType ServiceMarket => MarketType.Futures;
        public override CommonExchangeType ServiceExchange => CommonExchangeType.HyperLiquid;
    }
}
