/*
 * Reports Bitget USDT futures open interest, current reading only. History calls return an empty
 * list without contacting the exchange. The current call queries the V2 futures API, throws on any
 * unsuccessful response, and stamps the result with the local UTC clock, as no exchange time is
 * read from the response.
 */
using Bitget.Net.Clients;
using Bitget.Net.Enums;

using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.OpenInterest;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OpenInterest
{
    public sealed class BitgetOpenInterestGateway : IExchangeOpenInterestGateway
    {
        // https://www.bitget.com/api-doc/contract/market/Get-Open-Interest
        // https://www.bitget.com/api-doc/margin/common/support-symbols
        // Bitget exposes current futures open interest only.
        private readonly BitgetRestClient _restClient;

        public CommonExchangeType ExchangeType => CommonExchangeType.Bitget;

        public bool Supports(CurrencyPair currencyPair)
        {
            // Only Bitget futures pairs are accepted.
            return currencyPair.ExchangeType == CommonExchangeType.Bitget && currencyPair.MarketType == MarketType.Futures;
        }

        public BitgetOpenInterestGateway(ECC ecc)
        {
            // The factory's tuple is deconstructed, and only the REST client is kept.
            var client = ecc.Bitget(ExchangeClientVariant.PriceUpdater, null);
            (_restClient, _) = client;
        }

        public Task<IReadOnlyList<OpenInterestPoint>> GetHistoryAsync(
            CurrencyPair currencyPair,
            string interval,
            CancellationToken cancellationToken = default)
        {
            // Completes immediately with an empty list for every pair and interval.
            return Task.FromResult<IReadOnlyList<OpenInterestPoint>>([]);
        }

        public async Task<OpenInterestPoint> GetCurrentAsync(
            CurrencyPair currencyPair,
            CancellationToken cancellationToken = default)
        {
            // The product type is fixed to USDT futures, so every symbol is looked up in that
            // product line.
            var result = await _restClient.FuturesApiV2.ExchangeData.GetOpenInterestAsync(
                BitgetProductTypeV2.UsdtFutures,
                currencyPair.Symbol,
                cancellationToken).ConfigureAwait(false);

            if (!result.Success || result.Data is null)
            {
                throw new InvalidOperationException(
                    $"Bitget current open interest failed for {currencyPair.Symbol}: {result.Error}");
            }

            // The response's Quantity is taken as the open interest figure.
            var currentOpenInterest = result.Data.Quantity;
            // The local clock at receipt times the point, so both the bucket and the exact time
            // show when the response arrived.
            var timestamp = DateTime.UtcNow;

            // The bucket start is the receipt time floored to the Min1 interval.
            return new OpenInterestPoint(
                OpenInterestIntervals.FloorToInterval(timestamp, OpenInterestIntervals.Min1),
                timestamp,
                currentOpenInterest);
        }
    }
}
