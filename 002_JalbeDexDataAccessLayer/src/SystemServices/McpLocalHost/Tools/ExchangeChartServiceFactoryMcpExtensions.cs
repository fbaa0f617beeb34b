using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.UseCases.Chart.ChartGetHistoricalCurrencyPairBySymbol;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Tools;

public static class ExchangeChartServiceFactoryMcpExtensions
{
    /// <summary>
    /// Historical klines of the pair through the chart pipeline the terminal's charts use. Volume is the quote volume when
    /// the exchange gives it, else the base volume; the prices are reported under the pair's own market.
    /// </summary>
    public static async Task<GetHistoricalCurrencyPairBySymbolOutput> GetHistoricalCurrencyPairBySymbolAsync(
        this IExchangeChartServiceFactory exchangeChartServiceFactory,
        GetHistoricalCurrencyPairBySymbolInput input,
        CancellationToken cancellationToken = default)
    {
        // The spot flag decides which price set is filled. A spot pair gets the Spot* fields and
        // leaves the Futures* fields and VolumeFutures null, and a futures pair gets the reverse.
        var spot = input.CurrencyPair.MarketType == MarketType.Spot;
        // The chart service is disposed when this method returns, so it lives only for this one
        // fetch.
        await using var chartService = await exchangeChartServiceFactory
            .CreateAsync(input.CurrencyPair, input.Interval, cancellationToken).ConfigureAwait(false);
        // With no end time, the fetch ends at the current UTC time, which returns the latest
        // klines.
        var klines = await chartService
            .GetKlinesAsync(input.EndTimeUtc ?? DateTimeOffset.UtcNow, input.Limit).ConfigureAwait(false);
        return new GetHistoricalCurrencyPairBySymbolOutput
        {
            Data = klines.Select(k => new HistoricalKline(k.Open, k.High, k.Low, k.Close, k.DateTime, k.TimeSpan, k.QuoteVolume ?? k.Volume, k.QuoteVolume)
            {
                TradeVolumeType = k.QuoteVolume is null ? TradeVolumeType.Base : TradeVolumeType.Quote,
                SpotOpen = spot ? k.Open : null,
                SpotHigh = spot ? k.High : null,
                SpotLow = spot ? k.Low : null,
                SpotClose = spot ? k.Close : null,
                FuturesOpen = spot ? null : k.Open,
                FuturesHigh = spot ? null : k.High,
                FuturesLow = spot ? null : k.Low,
                FuturesClose = spot ? null : k.Close,
                VolumeFutures = spot ? null : k.QuoteVolume ?? k.Volume,
            }).ToList(),
            DataUpdateType = DataUpdateType.History,
            PriorityServerType = spot ? DataServerType.SpotServer : DataServerType.FuturesServer,
        };
    }
}
