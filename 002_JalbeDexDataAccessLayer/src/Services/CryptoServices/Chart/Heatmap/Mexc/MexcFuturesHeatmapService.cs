/*
 * Registers the Mexc futures variant of the shared heatmap service: the HttpClient goes straight
 * to BaseHeatmapService, and only the market and exchange identity properties are overridden.
 */
using System.Net.Http;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Base;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Mexc
{
    public class MexcFuturesHeatmapService : BaseHeatmapService
    {
        // CONSTRUCTOR
        public MexcFuturesHeatmapService(HttpClient httpClient) : base(httpClient)
        {

        }

        // INITIALIZER
        public override MarketType ServiceMarket => MarketType.Futures;
        public override CommonExchangeType ServiceExchange => CommonExchangeType.Mexc;
    }
}
