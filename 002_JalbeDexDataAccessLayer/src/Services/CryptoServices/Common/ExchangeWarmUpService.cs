/*
 * Keeps exchange API access active by sending a light authenticated account request to each
 * started exchange once a minute. StartWarmingUpExchange cancels any earlier warm-up for the same
 * key and registers a new cancellation source. It then gets REST clients from _ecc, or uses
 * _tigerXApi for Binance on the TigerX environment, and starts one or two fire-and-forget loops.
 * All loops of one start share that source, so StopWarmingUpExchange ends them together. Dispose
 * releases the sources still held in the dictionary.
 */
using System.Collections.Concurrent;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.TigerX;
using Binance.Net.Objects.Models.Spot;
using Binance.Net.Objects.Models.Futures;
using Bybit.Net.Objects.Models.V5;
using OKX.Net.Objects.Account;
using Kucoin.Net.Objects.Models.Spot;
using Kucoin.Net.Objects.Models.Futures;
using GateIo.Net.Objects.Models;
using Bitget.Net.Objects.Models.V2;
using Mexc.Net.Objects.Models.Spot;
using HyperLiquid.Net.Objects.Models;
using BloFin.Net.Objects.Models;
using Bitget.Net.Enums;
using BloFin.Net.Enums;
using CryptoExchange.Net.Objects;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common;

public class ExchangeWarmUpService : IDisposable
{
    private readonly ECC _ecc;
    private readonly TigerXApi _tigerXApi;
    private readonly ILogger<ExchangeWarmUpService> _logger;
    /// <summary>
    /// The key keeps the environment only when IsSpecial() is true and stores null otherwise. So
    /// for one exchange, all non-special environments share a single entry, and starting one of
    /// them cancels the loops of another.
    /// </summary>
    private readonly ConcurrentDictionary<(CommonExchangeType, ExchangeEnvironment), CancellationTokenSource> _warmUpTasks = new();

    public ExchangeWarmUpService(ECC ecc, TigerXApi tigerXApi, ILogger<ExchangeWarmUpService> logger)
    {
        _ecc = ecc;
        _tigerXApi = tigerXApi;
        _logger = logger;
    }

    public void StartWarmingUpExchange(CommonExchangeType exchangeType, ExchangeEnvironment exchangeEnvironment)
    {
        // Cancels the loops of the previous start for this key before its source is replaced.
        // Without this step, those loops would keep running and nothing would hold their source to
        // stop them.
        StopWarmingUpExchange(exchangeType, exchangeEnvironment);
            
        var cts = new CancellationTokenSource();
        // The source is stored before the switch. In the default case it stays registered even
        // though no loop is started.
        _warmUpTasks[(exchangeType, exchangeEnvironment.IsSpecial() ? exchangeEnvironment : null)] = cts;
            
        switch (exchangeType)
        {
            case CommonExchangeType.Binance:
            {
                // On the TigerX environment the Binance clients are not used. The portfolio-assets
                // call goes through the TigerXResult overload of WarmUpLoopAsync.
                if(exchangeEnvironment.Equals(ExchangeEnvironment.TigerX))
                    _ = WarmUpLoopAsync(() => _tigerXApi.GetPortfolioAssetsAsync(new PortfolioAssetsRequest(), cts.Token),  TimeSpan.FromMinutes(1), cts.Token);
                else
                {
                    // Only the REST client from the returned pair is used; every warm-up here is
                    // an HTTP request.
                    var (binanceApi, _) = _ecc.Binance(ExchangeClientVariant.ApiKey, exchangeEnvironment);
                    // Both loops capture the same cts.Token, so one Cancel stops the spot and
                    // futures requests together.
                    _ = WarmUpLoopAsync(() => binanceApi.SpotApi.Account.GetAccountStatusAsync(ct: cts.Token), TimeSpan.FromMinutes(1), cts.Token);
                    _ = WarmUpLoopAsync(() => binanceApi.UsdFuturesApi.Account.GetAccountConfigurationAsync(ct: cts.Token), TimeSpan.FromMinutes(1), cts.Token);
                }
                break;
            }
            case CommonExchangeType.Bybit:
            {
                var (bybitApi, _) = _ecc.Bybit(ExchangeClientVariant.ApiKey, exchangeEnvironment);
                _ = WarmUpLoopAsync(() => bybitApi.V5Api.Account.GetApiKeyInfoAsync(ct: cts.Token),  TimeSpan.FromMinutes(1), cts.Token);
                break;
            }
            case CommonExchangeType.OKX:
            {
                var (okxApi, _) = _ecc.OKX(ExchangeClientVariant.ApiKey, exchangeEnvironment);
                _ = WarmUpLoopAsync(() => okxApi.UnifiedApi.Account.GetAccountBalanceAsync(ct: cts.Token),  TimeSpan.FromMinutes(1), cts.Token);
                break;
            }
            case CommonExchangeType.Kucoin:
            {
                var (kucoinApi, _) = _ecc.Kucoin(ExchangeClientVariant.ApiKey, exchangeEnvironment);
                _ = WarmUpLoopAsync(() => kucoinApi.SpotApi.Account.GetApiKeyInfoAsync(ct: cts.Token),  TimeSpan.FromMinutes(1), cts.Token);
                _ = WarmUpLoopAsync(() => kucoinApi.FuturesApi.Account.GetAccountOverviewAsync(ct: cts.Token),  TimeSpan.FromMinutes(1), cts.Token);
                break;
            }
            case CommonExchangeType.Gate:
            {
                var (gateApi, _) = _ecc.Gate(ExchangeClientVariant.ApiKey, exchangeEnvironment);
                _ = WarmUpLoopAsync(() => gateApi.SpotApi.Account.GetAccountBalancesAsync(ct: cts.Token),  TimeSpan.FromMinutes(1), cts.Token);
                // "usdt" selects the USDT-settled perpetual account, so the futures side is
                // exercised alongside spot.
                _ = WarmUpLoopAsync(() => gateApi.PerpetualFuturesApi.Account.GetAccountAsync("usdt", ct: cts.Token),  TimeSpan.FromMinutes(1), cts.Token);
                break;
            }
            case CommonExchangeType.Bitget:
            {
                var (bitgetApi, _) = _ecc.Bitget(ExchangeClientVariant.ApiKey, exchangeEnvironment);
                _ = WarmUpLoopAsync(() => bitgetApi.SpotApiV2.Account.GetAccountInfoAsync(ct: cts.Token),  TimeSpan.FromMinutes(1), cts.Token);
                _ = WarmUpLoopAsync(() => bitgetApi.FuturesApiV2.Account.GetBalancesAsync(BitgetProductTypeV2.UsdtFutures, ct: cts.Token),  TimeSpan.FromMinutes(1), cts.Token);
                break;
            }
            case CommonExchangeType.Mexc:
            {
                var (mexcApi, _) = _ecc.Mexc(ExchangeClientVariant.ApiKey, exchangeEnvironment);
                _ = WarmUpLoopAsync(() => mexcApi.SpotApi.Account.GetAccountInfoAsync(ct: cts.Token),  TimeSpan.FromMinutes(1), cts.Token);
                break;
            }
            case CommonExchangeType.HyperLiquid:
            {
                var (hyperLiquidApi, hyperLiquidSocketApi) = _ecc.HyperLiquid(ExchangeClientVariant.ApiKey, exchangeEnvironment);
                _ = WarmUpLoopAsync(() => hyperLiquidApi.FuturesApi.Account.GetAccountInfoAsync(ct: cts.Token),  TimeSpan.FromMinutes(1), cts.Token);
                break;
            }
            case CommonExchangeType.Blofin:
            {
                var (bloFinApi, bloFinSocketApi) = _ecc.Blofin(ExchangeClientVariant.ApiKey, exchangeEnvironment);
                _ = WarmUpLoopAsync(() => bloFinApi.FuturesApi.Account.GetBalancesAsync(ct: cts.Token),  TimeSpan.FromMinutes(1), cts.Token);
                break;
            }
            default:
                _logger.LogWarning("Received undefined exchangeType: {ExchangeType}", exchangeType);
                return;
        }
        
        _logger.LogInformation("{ExchangeType} warm up initiated", exchangeType);
    }

    public void StopWarmingUpExchange(CommonExchangeType exchangeType, ExchangeEnvironment exchangeEnvironment)
    {
        try
        {
            _logger.LogInformation("Stopping warmup for exchangeType {exchangeType}", exchangeType);
            // The indexer throws KeyNotFoundException when nothing has been started for this key,
            // as on the first Start, and the catch below swallows it. The entry is not removed:
            // the cancelled source stays in place until the next Start for the key overwrites it.
            _warmUpTasks[(exchangeType, exchangeEnvironment.IsSpecial() ? exchangeEnvironment : null)].Cancel();
        }
        catch (Exception e)
        {
            // ignore
        }
    }

    /// <summary>
    /// Runs until the token is cancelled: it calls func, logs, then waits for delay. Exceptions
    /// other than OperationCanceledException are not caught, so they end the loop, and callers
    /// discard the returned task.
    /// </summary>
    private async Task WarmUpLoopAsync<T>(Func<Task<WebCallResult<T>>> func, TimeSpan delay, CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            try
            {
                var result = await func();
                if(result.RequestUrl != null)
                    _logger.LogInformation("warming up for request url {requestUrl}", new Uri(result.RequestUrl).GetLeftPart(UriPartial.Path));
                // The delay takes the token, so a Stop ends the one-minute wait at once. The
                // OperationCanceledException it throws is caught below and breaks the loop.
                await Task.Delay(delay, ct);
            }
            catch (OperationCanceledException) { break; }
        }
    }

    private async Task WarmUpLoopAsync<T>(Func<Task<TigerXResult<T>>> func, TimeSpan delay, CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            try
            {
                var result = await func();
                // Logs only when the TigerX call returned data; a result without data is not
                // logged, and the loop still waits and repeats.
                if(result.Data != null)
                    _logger.LogInformation("warming up for tigerX portfolio assets request");
                await Task.Delay(delay, ct);
            }
            catch (OperationCanceledException) { break; }
        }
    }

    public void Dispose()
    {
        // Disposes only the sources currently in the dictionary. Sources replaced by earlier Start
        // calls for the same key are no longer reachable here.
        foreach (var cts in _warmUpTasks.Values) cts.Dispose();
    }
}
