/*
 * Registers the Mexc spot variant of the shared heatmap service; the HttpClient is passed to
 * BaseHeatmapService unchanged, and only the market and exchange identity are overridden.
 */
using System.Net.Http;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Base;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Mexc
{
    public class MexcSpotHeatmapService : BaseHeatmapService
    {
        // CONSTRUCTOR
        public MexcSpotHeatmapService(HttpClient httpClient) : base(httpClient)
        {

        }

        // INITIALIZER
        public override MarketType ServiceMarket => MarketType.Spot;
        public override CommonExchangeType ServiceExchange => CommonExchangeType.Mexc;
    }
}
