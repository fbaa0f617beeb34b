/*
 * Opens OKX ticker and MEXC daily-kline websocket streams, either for one currency pair or for a
 * whole set in a single call. Each method awaits the socket client, throws a plain Exception when
 * the call reports failure, and otherwise wraps the returned subscription in a
 * RenewableSubscription. Updates are routed to the OnOkx and OnMexc handler methods.
 */
using System.Collections.Concurrent;
using System.Threading.Channels;
using Binance.Net.Clients;
using Bitget.Net.Clients;
using Bybit.Net.Clients;
using CryptoExchange.Net.Objects.Sockets;
using GateIo.Net.Clients;
using HTX.Net.Clients;
using Kucoin.Net.Clients;
using Mexc.Net.Clients;
using OKX.Net.Clients;
using JalbeDex.ApplicationCore.Interfaces.Common;
using JalbeDex.ApplicationCore.Models.CryptoExchange;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.DataAccessLayer.Services.TradingStrategyServices;
using JalbeDex.DataAccessLayer.Services.Utils;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common;

public partial class PriceUpdater : IDisposable
{
    private async Task<RenewableSubscription> SubscribeOkxTickerAsync(
        CurrencyPair currencyPair, CancellationToken ct)
    {
        // The lambda captures currencyPair, so every update on this stream reaches the handler
        // together with the pair it was subscribed for.
        var result = await okxSocketClient.UnifiedApi.ExchangeData.SubscribeToTickerUpdatesAsync(
            currencyPair.Symbol, data => OnOkxTickerUpdate(data, currencyPair), ct
        );
        // If Error is null, the thrown exception's message is null as well.
        if (!result.Success) throw new(result.Error?.Message);
        return new(result.Data);
    }

    private async Task<RenewableSubscription> SubscribeOkxTickersAsync(
        HashSet<CurrencyPair> currencyPairs, CancellationToken ct)
    {
        // One subscription covers all symbols in the set. The handler is passed as a method group,
        // so it receives no CurrencyPair argument.
        var result = await okxSocketClient.UnifiedApi.ExchangeData.SubscribeToTickerUpdatesAsync(
            currencyPairs.Select(x => x.Symbol), OnOkxTickerUpdate, ct
        );
        if (!result.Success) throw new(result.Error?.Message);
        return new(result.Data);
    }

    private async Task<RenewableSubscription> SubscribeMexcKlineAsync(
        CurrencyPair currencyPair, CancellationToken ct)
    {
        // The interval is fixed at one day for single-pair MEXC klines.
        var result = await mexcSocketClient.SpotApi.SubscribeToKlineUpdatesAsync(
            currencyPair.Symbol, Mexc.Net.Enums.KlineInterval.OneDay, data => OnMexcKlineBigDataUpdate(data, currencyPair), ct
        );
        if (!result.Success) throw new(result.Error?.Message);
        return new(result.Data);
    }

    private async Task<RenewableSubscription> SubscribeMexcKlinesAsync(
        HashSet<CurrencyPair> currencyPairs, CancellationToken ct)
    {
        // The set-based MEXC stream also uses daily candles.
        var result = await mexcSocketClient.SpotApi.SubscribeToKlineUpdatesAsync(
            currencyPairs.Select(x => x.Symbol), Mexc.Net.Enums.KlineInterval.OneDay, OnMexcKlineBigDataUpdate, ct
        );
        if (!result.Success) throw new(result.Error?.Message);
        return new(result.Data);
    }
}
