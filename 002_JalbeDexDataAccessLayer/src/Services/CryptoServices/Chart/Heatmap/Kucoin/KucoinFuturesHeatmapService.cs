/*
 * Registers the Kucoin futures variant of the shared heatmap service: the HttpClient goes straight
 * to BaseHeatmapService, and only the market and exchange identity properties are overridden.
 */
using System.Net.Http;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Base;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Kucoin
{
    public class KucoinFuturesHeatmapService : BaseHeatmapService
    {
        // CONSTRUCTOR
        public KucoinFuturesHeatmapService(HttpClient httpClient) : base(httpClient)
        {

        }

        // INITIALIZER
        public override MarketType ServiceMarket => MarketType.Futures;
        public override CommonExchangeType ServiceExchange => CommonExchangeType.Kucoin;
    }
}
