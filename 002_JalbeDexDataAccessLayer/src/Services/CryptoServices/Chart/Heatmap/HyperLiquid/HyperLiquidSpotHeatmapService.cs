/*
 * Registers the HyperLiquid spot variant of the shared heatmap service; the HttpClient is handed
 * to BaseHeatmapService unchanged, and only the market and exchange identity are overridden.
 */
using System.Net.Http;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Base;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.HyperLiquid
{
    public class HyperLiquidSpotHeatmapService : BaseHeatmapService
    {
        // CONSTRUCTOR
        public HyperLiquidSpotHeatmapService(HttpClient httpClient) : base(httpClient)
        {

        }

        // INITIALIZER
        public override MarketType ServiceMarket => MarketType.Spot;
        public override CommonExchangeType ServiceExchange => CommonExchangeType.HyperLiquid;
    }
}
