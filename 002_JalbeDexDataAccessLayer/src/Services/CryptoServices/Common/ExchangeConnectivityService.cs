/*
 * Tracks outgoing delay and reachability to crypto exchanges in two ways. Passively, it works per
 * currency pair from the response times of REST calls made elsewhere. Actively, it works per
 * exchange and market type through a background loop that times a lightweight REST call and then
 * waits five seconds. Active measuring is reference-counted: GetConnectivityAndStartMeasuring
 * hands out a shared ConnectivityEntity, and ReturnConnectivityAndStopMeasuring gives it back. A
 * stopped loop starts again on the next acquire, and the release that drops the count from one
 * stops it. Each running loop is tied to a CancellationTokenSource stored under its key, and
 * delays are recorded as half the round trip.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Binance.Net.Interfaces.Clients;
using Bybit.Net.Interfaces.Clients;
using Bybit.Net.Objects.Models.V5;
using CryptoExchange.Net.Objects;
using GateIo.Net.Interfaces.Clients;
using HyperLiquid.Net.Enums;
using HyperLiquid.Net.Interfaces.Clients;
using OKX.Net.Interfaces.Clients;
using Kucoin.Net.Interfaces.Clients;
using Bitget.Net.Interfaces.Clients;
using Mexc.Net.Interfaces.Clients;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Connectivity;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using ApiCredentials = CryptoExchange.Net.Authentication.ApiCredentials;
using Kucoin.Net.Objects.Models.Spot.Socket;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using BingX.Net.Objects.Models;
using Bitget.Net.Objects.Models.V2;
using Kucoin.Net.Objects.Models.Futures;
using Coinbase.Net.Interfaces.Clients;
using OneOf;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common;

public partial class ExchangeConnectivityService : InitializableService, IDisposable
{
    private readonly ConnectionsConfigurationService connectionsConfigurationService;

    /// <summary>
    /// Passive entities, one per currency pair; they are created on first lookup or measurement and
    /// are never removed here.
    /// </summary>
    private readonly ConcurrentDictionary<CurrencyPair, ConnectivityEntity> outgoingConnectivity = new();

    /// <summary>
    /// Token source of the loop running for each key; StartMeasuring replaces it and StopMeasuring
    /// removes and cancels it.
    /// </summary>
    private readonly ConcurrentDictionary<(CommonExchangeType exchangeType, MarketType marketType), CancellationTokenSource> cancellationTokenSources = new();

    /// <summary>
    /// Shared entity and holder count per key. The entry stays after the count returns to zero, so
    /// a restarted loop writes into the same object that earlier holders still reference.
    /// </summary>
    private readonly ConcurrentDictionary<(CommonExchangeType exchangeType, MarketType marketType), 
        (ConnectivityEntity connectivity, int outgoingMeasuringServicesCount)> outgoingConnectivityFromMeasuring = new();

    private readonly IBinanceRestClient binanceRestClient;
    private readonly IBybitRestClient bybitRestClient;
    private readonly IOKXRestClient okxRestClient;
    private readonly IKucoinRestClient kucoinRestClient;
    private readonly IGateIoRestClient gateRestClient;
    private readonly IBitgetRestClient bitgetRestClient;
    private readonly IMexcRestClient mexcRestClient;
    private readonly IHyperLiquidRestClient hyperliquidRestClient;
    /// <summary>
    /// Taken for the whole body of acquire and release, so count changes and loop start or stop for
    /// a key do not interleave.
    /// </summary>
    private readonly PFLock connectionsLocker = new PFLock(1, 1);
    private readonly IHandlingNotificationManager handlingNotificationManager;
    private readonly ILogger<ExchangeConnectivityService> logger;

    public ExchangeConnectivityService(ConnectionsConfigurationService connectionsConfigurationService, 
        ECC ecc, IHandlingNotificationManager handlingNotificationManager, 
        ILogger<ExchangeConnectivityService> logger)
    {
        this.connectionsConfigurationService = connectionsConfigurationService;

        // Only the REST side of each client is kept; all eight come from ecc with the
        // StatelessMisc variant and a null second argument.
        binanceRestClient = ecc.Binance(ExchangeClientVariant.StatelessMisc, null).Rest;
        bybitRestClient = ecc.Bybit(ExchangeClientVariant.StatelessMisc, null).Rest;
        okxRestClient = ecc.OKX(ExchangeClientVariant.StatelessMisc, null).Rest;
        kucoinRestClient = ecc.Kucoin(ExchangeClientVariant.StatelessMisc, null).Rest;
        gateRestClient = ecc.Gate(ExchangeClientVariant.StatelessMisc, null).Rest;
        bitgetRestClient = ecc.Bitget(ExchangeClientVariant.StatelessMisc, null).Rest;
        mexcRestClient = ecc.Mexc(ExchangeClientVariant.StatelessMisc, null).Rest;
        hyperliquidRestClient = ecc.HyperLiquid(ExchangeClientVariant.StatelessMisc, null).Rest;

        this.logger = logger;
        this.handlingNotificationManager = handlingNotificationManager;
    }

    public void MeasureOutgoingConnectivityFor<T>(CurrencyPair currencyPair, WebCallResult<T> response)
    {
        // With no response time, or one whose milliseconds component is zero, a random 100–149 ms
        // is used, since Next excludes its upper bound. Otherwise half the round trip is used, so
        // a 300 ms call records 150 ms.
        var responseTime = response.ResponseTime is null || response.ResponseTime.Value.Milliseconds == 0
            ? TimeSpan.FromMilliseconds(Random.Shared.Next(100, 150))
            : response.ResponseTime.Value / 2;

        MeasureOutgoingConnectivityFor(currencyPair, responseTime);
    }

    public void MeasureOutgoingConnectivityFor(CurrencyPair currencyPair, WebCallResult response)
    {
        // Same rule as the generic overload, for calls that return no data.
        var responseTime = response.ResponseTime is null || response.ResponseTime.Value.Milliseconds == 0
            ? TimeSpan.FromMilliseconds(Random.Shared.Next(100, 150))
            : response.ResponseTime.Value / 2;

        MeasureOutgoingConnectivityFor(currencyPair, responseTime);
    }

    /// <summary>
    /// Pause after each round, so one round takes the call time plus five seconds.
    /// </summary>
    private static readonly TimeSpan MeasuringInterval = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Measures in the background until the token is cancelled: each round times one call, stores
    /// half the round trip as the delay (the same rule as MeasureOutgoingConnectivityFor), and marks
    /// the entity unreachable when the call fails.
    /// </summary>
    public void MeasureOutgoingConnectivity<TResult>(ConnectivityEntity connectivity, Func<Task<TResult>> call,
        CancellationToken ct)
        => _ = MeasureAsync(null, connectivity, call, ct);

    /// <summary>
    /// Same loop as MeasureOutgoingConnectivity, but the exchange is passed so failure logs name
    /// it.
    /// </summary>
    private void Ping<TResult>(CommonExchangeType exchangeType, ConnectivityEntity connectivity, Func<Task<TResult>> call,
        CancellationToken ct)
        => _ = MeasureAsync(exchangeType, connectivity, call, ct);

    /// <summary>
    /// Started without being awaited, so it must never let an exception escape; every path below
    /// either handles the error or returns.
    /// </summary>
    private async Task MeasureAsync<TResult>(CommonExchangeType? exchangeType, ConnectivityEntity connectivity,
        Func<Task<TResult>> call, CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                var result = await call();
                // Half of the elapsed time is stored, so 240 ms becomes 120. The delay is written
                // even when the call returned a failed result.
                connectivity.Delay = stopwatch.ElapsedMilliseconds / 2;
                // Only a CallResult with Success false counts as unreachable; results of any other
                // type count as reachable.
                connectivity.IsReachable = result is not CallResult { Success: false };
            }
            catch (Exception ex) when (!ct.IsCancellationRequested)
            {
                // A failure while still active marks the entity unreachable and keeps the previous
                // delay; the loop then waits and tries again.
                connectivity.IsReachable = false;
                logger.LogDebug(ex, "Connectivity measurement for {Exchange} failed", exchangeType);
            }
            catch (Exception)
            {
                // An exception after cancellation ends the loop quietly instead of marking the
                // entity unreachable.
                return;
            }

            try
            {
                // The wait observes the token, so a stop during the pause ends the loop at once
                // rather than after five seconds.
                await Task.Delay(MeasuringInterval, ct);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }
    }

    public void MeasureOutgoingConnectivityFor(CurrencyPair currencyPair, TimeSpan responseTime)
    {
        // The default entity is built as an argument before the call, so one is created even when
        // the pair already exists.
        var connectivity = outgoingConnectivity.GetOrAdd(currencyPair, ConnectivityEntity.CreateDefault());
        // Truncated to whole milliseconds; the entity is marked reachable because a timed response
        // arrived.
        connectivity.Delay = (long)responseTime.TotalMilliseconds;
        connectivity.IsReachable = true;
    }

    /// <summary>
    /// Each successful call must be paired with one ReturnConnectivityAndStopMeasuring, or the loop
    /// for that key never stops.
    /// </summary>
    public async Task<ConnectivityEntity> GetConnectivityAndStartMeasuring(CommonExchangeType exchangeType,
        MarketType marketType)
    {
        using PFLock.PFLockReleaser releaser = await connectionsLocker.LockAsync();
        // ConcurrentDictionary may run these delegates more than once when writers race, which
        // would start duplicate loops. Holding the lock keeps each delegate to a single run. A new
        // key gets a fresh entity, a started loop and a count of 1; an existing key gets its count
        // raised by one.
        var connectivity = outgoingConnectivityFromMeasuring.AddOrUpdate((exchangeType, marketType),
            _ =>
            {
                var connectivity = ConnectivityEntity.CreateDefault();

                StartMeasuring(exchangeType, marketType, connectivity);

                return (connectivity, 1);
            },
            (_, tuple) =>
            {
                var (connectivity, outgoingMeasuringServicesCount) = tuple;

                // A count of zero means the last holder stopped the loop, so it is restarted on
                // the existing entity.
                if (outgoingMeasuringServicesCount == 0)
                    StartMeasuring(exchangeType, marketType, connectivity);

                ++outgoingMeasuringServicesCount;

                return (connectivity, outgoingMeasuringServicesCount);
            }).connectivity;

        return connectivity;
    }

    public async Task ReturnConnectivityAndStopMeasuring(CommonExchangeType exchangeType, MarketType marketType)
    {
        using PFLock.PFLockReleaser releaser = await connectionsLocker.LockAsync();
        // Releasing a key that was never acquired stores a default entity with count 0. A later
        // acquire then takes the update branch and starts measuring from there.
        outgoingConnectivityFromMeasuring.AddOrUpdate((exchangeType, marketType),
            _ => (ConnectivityEntity.CreateDefault(), 0),
            (_, tuple) =>
            {
                var (connectivity, outgoingMeasuringServicesCount) = tuple;

                // Only the release by the last holder stops the loop; earlier releases just lower
                // the count.
                if (outgoingMeasuringServicesCount == 1)
                    StopMeasuring(exchangeType, marketType);

                // Clamped so surplus releases leave the count at zero rather than negative.
                outgoingMeasuringServicesCount = Math.Max(outgoingMeasuringServicesCount - 1, 0);

                return (connectivity, outgoingMeasuringServicesCount);
            });
    }

    public ConnectivityEntity GetOutgoingConnectivity(CurrencyPair currencyPair)
    {
        // An unseen pair gets a default entity inserted, so callers and later measurements share
        // the same object.
        return outgoingConnectivity.GetOrAdd(currencyPair, ConnectivityEntity.CreateDefault());
    }

    /// <summary>
    /// There is nothing to prepare; measuring starts only through acquire.
    /// </summary>
    protected override Task InitializeService(CancellationToken ct = default)
    {
        return Task.CompletedTask;
    }

    private void StartMeasuring(CommonExchangeType exchangeType, MarketType marketType, ConnectivityEntity connectivity)
    {
        var key = (exchangeType, marketType);

        // Any loop already running for this key is cancelled first, so two loops never write to
        // one entity.
        StopMeasuring(exchangeType, marketType);

        var tokenSource = new CancellationTokenSource();

        // Stored before the loop starts so StopMeasuring can always find and cancel it.
        cancellationTokenSources[key] = tokenSource;

        // An exchange or market type not listed starts no loop. The token source is still
        // registered, and the entity keeps its default values.
        switch (exchangeType)
        {
            case CommonExchangeType.Binance:
                switch (marketType)
                {
                    case MarketType.Spot:
                        Ping(CommonExchangeType.Binance,
                            connectivity, () => binanceRestClient.SpotApi.ExchangeData.PingAsync(tokenSource.Token),
                            tokenSource.Token);
                        break;
                    case MarketType.Futures:
                        Ping(CommonExchangeType.Binance,
                            connectivity, () => binanceRestClient.UsdFuturesApi.ExchangeData.PingAsync(tokenSource.Token),
                            tokenSource.Token);
                        break;
                }

                break;
            case CommonExchangeType.Bybit:
                // Bybit, and OKX below, use the same server-time call whatever the market type.
                Ping(CommonExchangeType.Bybit,
                    connectivity, () => bybitRestClient.V5Api.ExchangeData.GetServerTimeAsync(tokenSource.Token),
                    tokenSource.Token);
                break;
            case CommonExchangeType.OKX:
                Ping(CommonExchangeType.OKX,
                    connectivity, () => okxRestClient.UnifiedApi.ExchangeData.GetServerTimeAsync(tokenSource.Token),
                    tokenSource.Token);
                break;
            case CommonExchangeType.Kucoin:
                switch (marketType)
                {
                    case MarketType.Spot:
                        Ping(CommonExchangeType.Kucoin,
                            connectivity, () => kucoinRestClient.SpotApi.ExchangeData.GetServerTimeAsync(tokenSource.Token),
                            tokenSource.Token);
                        break;
                    case MarketType.Futures:
                        Ping(CommonExchangeType.Kucoin,
                            connectivity, () => kucoinRestClient.FuturesApi.ExchangeData.GetServerTimeAsync(tokenSource.Token),
                            tokenSource.Token);
                        break;
                }
                break;
            case CommonExchangeType.Gate:
                switch (marketType)
                {
                    case MarketType.Spot:
                        Ping(CommonExchangeType.Gate,
                            connectivity, () => gateRestClient.SpotApi.ExchangeData.GetServerTimeAsync(tokenSource.Token),
                            tokenSource.Token);
                        break;
                    case MarketType.Futures:
                        Ping(CommonExchangeType.Gate,
                            connectivity, () => gateRestClient.PerpetualFuturesApi.ExchangeData.GetServerTimeAsync(tokenSource.Token),
                            tokenSource.Token);
                        break;
                }
                break;
            case CommonExchangeType.Bitget:
                switch (marketType)
                {
                    case MarketType.Spot:
                        Ping(CommonExchangeType.Bitget,
                            connectivity, () => bitgetRestClient.SpotApiV2.ExchangeData.GetServerTimeAsync(tokenSource.Token),
                            tokenSource.Token);
                        break;
                    case MarketType.Futures:
                        Ping(CommonExchangeType.Bitget,
                            connectivity, () => bitgetRestClient.FuturesApiV2.ExchangeData.GetServerTimeAsync(tokenSource.Token),
                            tokenSource.Token);
                        break;
                }
                break;
            case CommonExchangeType.Mexc:
                switch (marketType)
                {
                    case MarketType.Spot:
                        Ping(CommonExchangeType.Mexc,
                            connectivity, () => mexcRestClient.SpotApi.ExchangeData.GetServerTimeAsync(tokenSource.Token),
                            tokenSource.Token);
                        break;
                    case MarketType.Futures:
                        Ping(CommonExchangeType.Mexc,
                            connectivity, () => mexcRestClient.FuturesApi.ExchangeData.GetServerTimeAsync(tokenSource.Token),
                            tokenSource.Token);
                        break;
                }
                break;
            case CommonExchangeType.HyperLiquid:
                switch (marketType)
                {
                    case MarketType.Spot:
                        // A one-day candle request over the past day serves as the probe. The time
                        // window is recomputed every round because DateTime.Now is read each time
                        // the lambda runs.
                        Ping(CommonExchangeType.HyperLiquid,
                            connectivity, () => hyperliquidRestClient.SpotApi.ExchangeData.GetKlinesAsync("BTCUSDC", KlineInterval.OneDay, DateTime.Now.AddDays(-1), DateTime.Now, tokenSource.Token),
                            tokenSource.Token);
                        break;
                    case MarketType.Futures:
                        // Futures uses a different fixed symbol from spot but otherwise the same
                        // request.
                        Ping(CommonExchangeType.HyperLiquid,
                            connectivity, () => hyperliquidRestClient.FuturesApi.ExchangeData.GetKlinesAsync("BTCUSD", KlineInterval.OneDay, DateTime.Now.AddDays(-1), DateTime.Now, tokenSource.Token),
                            tokenSource.Token);
                        break;
                }
                break;
        }
    }

    private void StopMeasuring(CommonExchangeType exchangeType, MarketType marketType)
    {
        try
        {
            var key = (exchangeType, marketType);

            // Removing before cancelling means a following StartMeasuring never finds a token
            // source that is already cancelled.
            if (cancellationTokenSources.TryRemove(key, out var cancellationTokenSource))
            {
                // The loop sees this at its next check or during its pause and returns; the entity
                // keeps its last values.
                cancellationTokenSource.Cancel();
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Has no body, so it does not cancel running loops; they end only through StopMeasuring.
    /// </summary>
    public void Dispose()
    {
    }
}
