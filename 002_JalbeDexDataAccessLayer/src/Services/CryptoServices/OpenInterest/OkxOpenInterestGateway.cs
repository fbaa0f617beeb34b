/*
 * Provides OKX open interest for futures pairs. It reads the current value of a swap instrument,
 * and its history call always returns an empty list. Failed calls throw. A missing row or a
 * missing open-interest value gives null.
 */
using OKX.Net.Clients;
using OKX.Net.Enums;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.OpenInterest;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OpenInterest;

public sealed class OkxOpenInterestGateway : IExchangeOpenInterestGateway
{
    readonly OKXRestClient _rest;
    public CommonExchangeType ExchangeType => CommonExchangeType.OKX;

    public bool Supports(CurrencyPair currencyPair) => currencyPair.ExchangeType == CommonExchangeType.OKX && currencyPair.MarketType == MarketType.Futures;
    /// <summary>
    /// Keeps only the REST client from the tuple returned for the PriceUpdater variant.
    /// </summary>
    public OkxOpenInterestGateway(ECC ecc)
    {
        (_rest, var _) = ecc.OKX(ExchangeClientVariant.PriceUpdater, null);
    }

    public Task<IReadOnlyList<OpenInterestPoint>> GetHistoryAsync(CurrencyPair currencyPair, string interval, CancellationToken cancellationToken = default) => Task.FromResult<IReadOnlyList<OpenInterestPoint>>(Array.Empty<OpenInterestPoint>());

    public async Task<OpenInterestPoint?> GetCurrentAsync(CurrencyPair currencyPair, CancellationToken cancellationToken = default)
    {
        var result = await _rest.UnifiedApi.ExchangeData.GetOpenInterestsAsync(OKX.Net.Enums.InstrumentType.Swap, instrument: currencyPair.Symbol, ct: cancellationToken).ConfigureAwait(false);
        if (!result.Success || result.Data == null)
        {
            throw new InvalidOperationException($"OKX open interest failed for {currencyPair.Symbol}: {result.Error}");
        }

        var point = result.Data.FirstOrDefault();
        // Returns null both when OKX sends no rows and when the first row has no open-interest
        // value.
        if (point?.OpenInterest is not decimal openInterest)
        {
            return null;
        }

        var time = point.Time.ToUniversalTime();
        // Buckets the reading to the minute it falls in, keeping the exact time alongside.
        return new OpenInterestPoint(OpenInterestIntervals.FloorToInterval(time, "1m"), time, openInterest);
    }
}
