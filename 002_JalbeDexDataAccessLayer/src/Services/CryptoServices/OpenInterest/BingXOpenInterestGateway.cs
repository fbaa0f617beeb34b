/*
 * Reports BingX perpetual futures open interest through the shared gateway interface, current
 * reading only. History requests complete at once with an empty list. The current call throws on
 * any unsuccessful response and stamps the point with the exchange's own time, converted to UTC
 * and bucketed to the Min1 interval.
 */
using BingX.Net.Clients;

using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.OpenInterest;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OpenInterest
{
    public sealed class BingXOpenInterestGateway : IExchangeOpenInterestGateway
    {
        // https://bingx-api.github.io/docs/#/en-us/swapV2/market-api
        private readonly BingXRestClient _restClient;

        public CommonExchangeType ExchangeType => CommonExchangeType.BingX;

        public bool Supports(CurrencyPair currencyPair)
        {
            // Only BingX futures pairs are accepted.
            return currencyPair.ExchangeType == CommonExchangeType.BingX && currencyPair.MarketType == MarketType.Futures;
        }

        public BingXOpenInterestGateway(ECC ecc)
        {
            // Only the REST client from the returned tuple is kept; the second element is
            // discarded.
            var client = ecc.BingX(ExchangeClientVariant.PriceUpdater, null);
            (_restClient, _) = client;
        }

        public Task<IReadOnlyList<OpenInterestPoint>> GetHistoryAsync(
            CurrencyPair currencyPair,
            string interval,
            CancellationToken cancellationToken = default)
        {
            // No request is made; every pair and interval gets an empty list.
            return Task.FromResult<IReadOnlyList<OpenInterestPoint>>([]);
        }

        public async Task<OpenInterestPoint> GetCurrentAsync(
            CurrencyPair currencyPair,
            CancellationToken cancellationToken = default)
        {
            var result = await _restClient.PerpetualFuturesApi.ExchangeData.GetOpenInterestAsync(
                currencyPair.Symbol,
                cancellationToken).ConfigureAwait(false);

            if (!result.Success || result.Data is null)
            {
                throw new InvalidOperationException(
                    $"BingX open interest failed for {currencyPair.Symbol}: {result.Error}");
            }

            // The exchange-supplied time is used rather than the local clock.
            var timestamp = result.Data.Timestamp.ToUniversalTime();

            // The bucket start is that time floored to Min1, while the exact time is kept
            // alongside it.
            return new OpenInterestPoint(
                OpenInterestIntervals.FloorToInterval(timestamp, OpenInterestIntervals.Min1),
                timestamp,
                result.Data.OpenInterest);
        }
    }
}
