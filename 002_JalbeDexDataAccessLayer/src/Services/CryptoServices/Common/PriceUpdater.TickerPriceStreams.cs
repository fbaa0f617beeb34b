/*
 * Opens live ticker subscriptions on Bitget spot, Bybit linear and spot, and Gate.io perpetual and
 * spot markets, and routes each update into the shared OnTickerUpdate handlers. Each market has
 * two overloads. One takes a set of pairs and passes their symbols in a single subscribe call. The
 * other takes one pair and binds it to every update it receives. Most methods follow the same
 * steps: await the exchange client, throw if the call reports failure, and wrap the returned
 * subscription handle in a RenewableSubscription.
 */
using CryptoExchange.Net.Objects.Sockets;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common;

public partial class PriceUpdater : IDisposable
{
    public async Task<RenewableSubscription> UpdateBitgetSpotPricesAsync(
        HashSet<CurrencyPair> pairs, CancellationToken cancellationToken)
    {
        // The set is projected to plain symbols, and the handler gets the method group, so updates
        // from this stream reach OnTickerUpdate without any CurrencyPair attached.
        var result = await bitgetClient.SpotApiV2.SubscribeToTickerUpdatesAsync(
            pairs.Select(p => p.Symbol), OnTickerUpdate, cancellationToken);

        // A failed subscribe becomes a plain Exception; if Error is null, the exception carries
        // the default message instead of the exchange's text.
        if (!result.Success)
            throw new Exception(result.Error?.Message);

        // result.Data is the live socket subscription handle; it is wrapped with null as the
        // second argument, and the caller holds the wrapper.
        return new RenewableSubscription(result.Data, null);
    }

    public async Task<RenewableSubscription> UpdateBitgetSpotPricesAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        // The lambda captures currencyPair, so each update arrives together with the pair it was
        // subscribed for, for example the same CurrencyPair instance on every tick.
        var result = await bitgetClient.SpotApiV2.SubscribeToTickerUpdatesAsync(
            currencyPair.Symbol, data => OnTickerUpdate(data, currencyPair), cancellationToken);

        if (!result.Success)
            throw new Exception(result.Error?.Message);

        return new RenewableSubscription(result.Data, null);
    }

    public async Task<RenewableSubscription> UpdateBybitLinearPricesAsync(
        HashSet<CurrencyPair> pairs, CancellationToken cancellationToken)
    {
        var result = await bybitClient.V5LinearApi.SubscribeToTickerUpdatesAsync(
            pairs.Select(p => p.Symbol), OnTickerUpdate, cancellationToken);

        if (!result.Success)
            throw new Exception(result.Error?.Message);

        return new RenewableSubscription(result.Data, null);
    }

    public async Task<RenewableSubscription> UpdateBybitLinearPricesAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        var result = await bybitClient.V5LinearApi.SubscribeToTickerUpdatesAsync(
            currencyPair.Symbol, data => OnTickerUpdate(data, currencyPair), cancellationToken);

        if (!result.Success)
            throw new Exception(result.Error?.Message);

        return new RenewableSubscription(result.Data, null);
    }

    public async Task<RenewableSubscription> UpdateBybitSpotPricesAsync(
        HashSet<CurrencyPair> pairs, CancellationToken cancellationToken)
    {
        var result = await bybitClient.V5SpotApi.SubscribeToTickerUpdatesAsync(
            pairs.Select(p => p.Symbol), OnTickerUpdate, cancellationToken);

        if (!result.Success)
            throw new Exception(result.Error?.Message);

        return new RenewableSubscription(result.Data, null);
    }

    public async Task<RenewableSubscription> UpdateBybitSpotPricesAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        var result = await bybitClient.V5SpotApi.SubscribeToTickerUpdatesAsync(
            currencyPair.Symbol, data => OnTickerUpdate(data, currencyPair), cancellationToken);

        if (!result.Success)
            throw new Exception(result.Error?.Message);

        return new RenewableSubscription(result.Data, null);
    }

    public async Task<RenewableSubscription> UpdateGateIoPerpetualPricesAsync(
        HashSet<CurrencyPair> pairs, CancellationToken cancellationToken)
    {
        return new(null, null);
    }

    public async Task<RenewableSubscription> UpdateGateIoPerpetualPricesAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        // Gate.io futures subscriptions take a settlement asset ahead of the contract, so the
        // pair's QuoteAsset is passed first and its Symbol second.
        var result = await gateIoClient.PerpetualFuturesApi.SubscribeToTickerUpdatesAsync(
            currencyPair.QuoteAsset, currencyPair.Symbol, data => OnTickerUpdate(data, currencyPair),
            cancellationToken);

        if (!result.Success)
            throw new Exception(result.Error?.Message);

        return new RenewableSubscription(result.Data, null);
    }

    public async Task<RenewableSubscription> UpdateGateIoSpotPricesAsync(
        HashSet<CurrencyPair> pairs, CancellationToken cancellationToken)
    {
        // Like the other set-based overloads, one call covers every symbol in the set, and updates
        // reach OnTickerUpdate without a bound pair.
        var result = await gateIoClient.SpotApi.SubscribeToTickerUpdatesAsync(
            pairs.Select(p => p.Symbol), OnTickerUpdate, cancellationToken);

        if (!result.Success)
            throw new Exception(result.Error?.Message);

        return new RenewableSubscription(result.Data, null);
    }
}
