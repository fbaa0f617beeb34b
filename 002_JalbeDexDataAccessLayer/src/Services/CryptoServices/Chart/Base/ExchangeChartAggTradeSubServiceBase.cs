/*
 * Supplies chart klines for an exchange, serving second-level intervals from aggregated trades
 * when the aggTradeClient supports the exchange and deferring to the base chart service otherwise.
 * Initialize must run first: it builds the ChartServiceParams that EnsureInitialized returns and,
 * for aggregated-trade intervals, creates the second-candle aggregator. For history, trades from
 * the last 30 minutes are streamed from aggTradeClient, the derived class's REST spec is used as a
 * fallback when none arrive, and the trades are then aggregated into klines. For live data, socket
 * trades are fed into the aggregator, whose emitter forwards candles to the subscriber only while
 * the service is running.
 */
using Microsoft.Extensions.Logging;

using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.SecondCandleAggregator;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;

using System.Globalization;

using CryptoExchange.Net.Interfaces.Clients;
using Lorvinor.Aggtrades;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;

/// <summary>
/// 集约化交易(AggTrades)数据拉取的服务基类。
/// </summary>
/// <typeparam name="TRestClient">REST API 客户端类型。</typeparam>
/// <typeparam name="TSocketClient">WebSocket 客户端类型。</typeparam>
public abstract class ExchangeChartAggTradeSubServiceBase<TRestClient, TSocketClient>(
    IExchangeGateway<TRestClient, TSocketClient> gateway,
    AggTradeClient aggTradeClient,
    ILogger<IExchangeChartSubService> logger) : ExchangeChartSubServiceBase<TRestClient, TSocketClient>(gateway, logger)
    where TRestClient : class, IRestClient
    where TSocketClient : class, ISocketClient
{
    /// <summary>
    /// Set on every Initialize. GetSupportedIntervals uses it to add second intervals even when the
    /// current interval is not a second one.
    /// </summary>
    private bool _usePfAggTradesForSeconds;
    /// <summary>
    /// Shared by Initialize, SubscribeInternal and DisposeAsyncCore. It stays null until an
    /// Initialize sets UseAggTrades.
    /// </summary>
    private ISecondCandleAggregator? _aggregator;
    /// <summary>
    /// The interval the current aggregator was built with. A later Initialize with a different
    /// second interval rebuilds the aggregator.
    /// </summary>
    private TimeSpan _aggregatorInterval;

    /// <inheritdoc/>
    protected abstract RetryCallSpec<TRestClient, RetryCallResult<AggTradeCandle[]>> BuildFallbackAggTradeCandlesSpec(DateTimeOffset from, DateTimeOffset to, ChartServiceParams p);

    /// <inheritdoc/>
    protected abstract SubscriptionSpec<TSocketClient, Action<AggTradeCandle>> BuildAggTradeKlineSubscriptionSpec(ChartServiceParams serviceParams);

    /// <inheritdoc/>
    protected abstract bool IsFallbackAggTradeImplemented(ChartServiceParams serviceParams);

    /// <inheritdoc/>
    public override void Initialize(CurrencyPair currencyPair, string interval)
    {
        // Recomputed per currency pair, so reinitializing for another exchange can switch modes.
        _usePfAggTradesForSeconds = aggTradeClient.IsExchangeSupported(currencyPair.ExchangeType);

        // UseAggTrades needs both conditions: the interval is listed in SecondIntervals and the
        // exchange is supported. A second interval on an unsupported exchange takes the base path.
        var serviceParams = new ChartServiceParams
        {
            CurrencyPair = currencyPair,
            Interval = interval,
            IntervalTimeSpan = ChartServiceUtilities.ConvertToTimeSpan(interval),
            UseAggTrades = ChartServiceUtilities.SecondIntervals.Contains(interval) && _usePfAggTradesForSeconds
        };

        // The aggregator is created with the interval from the Initialize that uses aggregated
        // trades, and is recreated when a later Initialize uses a different second interval.
        if (serviceParams.UseAggTrades && (_aggregator is null || _aggregatorInterval != serviceParams.IntervalTimeSpan))
        {
            // The previous aggregator has its emitter set to null and is disposed before the
            // reference is replaced. A later non-aggregated Initialize keeps the aggregator, but
            // SubscribeInternal ignores it because UseAggTrades is false.
            _aggregator?.SetEmitter(null!);
            _aggregator?.Dispose();
            _aggregator = new Aggregator(serviceParams.IntervalTimeSpan);
            _aggregatorInterval = serviceParams.IntervalTimeSpan;
        }

        // Assigned only after the aggregator matches the new interval.
        ServiceParams = serviceParams;
    }

    /// <inheritdoc/>
    public override async Task<List<Kline>> GetKlinesAsync(DateTimeOffset utcEndTime, int? klinesLimit = null, CancellationToken cancellationToken = default)
    {
        var serviceParams = EnsureInitialized();

        if (serviceParams.UseAggTrades)
        {
            // With no limit given, 100 klines are requested.
            return await GetKlinesByPfAggTradesAsync(utcEndTime, klinesLimit ?? 100, serviceParams).ConfigureAwait(false);
        }

        return await base.GetKlinesAsync(utcEndTime, klinesLimit, cancellationToken);
    }

    /// <inheritdoc/>
    public override List<string> GetSupportedIntervals()
    {
        var serviceParams = EnsureInitialized();
        // For supported exchanges, second intervals are appended without duplicates, whatever the
        // current interval is.
        var supportedIntervals = GetSupportedIntervalsByApi(serviceParams.CurrencyPair);

        if (!_usePfAggTradesForSeconds)
        {
            return supportedIntervals;
        }

        foreach (var interval in ChartServiceUtilities.SecondIntervals)
        {
            if (!supportedIntervals.Contains(interval))
            {
                supportedIntervals.Add(interval);
            }
        }

        return supportedIntervals;
    }

    /// <inheritdoc/>
    protected override async Task SubscribeInternal(Action<VolumedOHLC> onUpdate)
    {
        // Read into a local before the checks, so the emitter and the trade callback both use the
        // same instance even if Initialize later replaces the field.
        var agg = _aggregator;
        var serviceParams = EnsureInitialized();

        if (!serviceParams.UseAggTrades || agg is null)
        {
            await base.SubscribeInternal(onUpdate).ConfigureAwait(false);
            return;
        }

        // Candles are dropped rather than forwarded while IsRunning is false.
        agg.SetEmitter(k =>
        {
            if (IsRunning)
            {
                onUpdate(k);
            }
        });

        var spec = BuildAggTradeKlineSubscriptionSpec(serviceParams);

        await Gateway.SuperviseSubscriptionAsync((client) =>
        {
            return spec.Call!(client, (tr) =>
            {
                // Each trade's time is marked as UTC before it reaches the aggregator.
                agg.OnTrade(DateTime.SpecifyKind(tr.TradeTime, DateTimeKind.Utc), tr.Price, tr.Qty);
            });
        }, ServiceGuid, CreateWsLog(serviceParams, nameof(SubscribeInternal)))!.ConfigureAwait(false);
    }

    /// <inheritdoc/>
    protected override int GetKlinesBatchSize(ChartServiceParams serviceParams)
    {
        // Aggregated-trade mode reports a batch size of 1 to the base class; other modes report 3.
        return serviceParams.UseAggTrades ? 1 : 3;
    }

    /// <summary>
    /// 获取聚合交易数据的批处理大小。
    /// </summary>
    /// <param name="serviceParams">图表服务参数。</param>
    /// <returns>批处理大小。</returns>
    protected virtual int GetAggTradesBatchSize(ChartServiceParams serviceParams)
    {
        // The number of trades requested per batch from aggTradeClient. Derived services may
        // override it.
        return 200;
    }
    private async Task<List<Kline>> GetKlinesByPfAggTradesAsync(DateTimeOffset utcEndTime, int klinesLimit, ChartServiceParams p)
    {
        var to = utcEndTime;
        // The window is always the 30 minutes before utcEndTime, whatever klinesLimit is. With a
        // 5-second interval that gives at most 360 klines (1800 s / 5), so a limit of 100 keeps
        // the last 100.
        var span = TimeSpan.FromMinutes(30);
        var from = to - span;
        var list = new List<AggTradeCandle>();

        // includeLive is false, so the enumeration ends after the historical range instead of
        // continuing with live trades.
        await foreach (var batch in aggTradeClient.SubscribeAsync(
            p.CurrencyPair.ExchangeType,
            [p.CurrencyPair.DisplaySymbol],
            fromTsMs: from.ToUnixTimeMilliseconds(),
            toTsMs: to.ToUnixTimeMilliseconds(),
            fromAggId: 0,
            batchSize: GetAggTradesBatchSize(p),
            includeLive: false,
            onEndOfHistory: null,
            isFutures: p.CurrencyPair.MarketType == ApplicationCore.Primitives.Enums.Trade.MarketType.Futures))
        {
            // Each batch holds parallel columns indexed by i. The AggId count gives the row count.
            var n = batch.AggId.Count;

            for (int i = 0; i < n; i++)
            {
                var ts = DateTimeOffset.FromUnixTimeMilliseconds(batch.EventTimeMs[i]);
                var tUtc = ts.UtcDateTime;
                // Invariant culture keeps decimal-point parsing independent of the server locale.
                // A malformed string throws and ends the whole request.
                var price = decimal.Parse(batch.Price[i], CultureInfo.InvariantCulture);
                var qty = decimal.Parse(batch.Qty[i], CultureInfo.InvariantCulture);

                list.Add(new AggTradeCandle
                {
                    TradeTime = DateTime.SpecifyKind(tUtc, DateTimeKind.Utc),
                    Price = price,
                    Qty = qty
                });
            }
        }

        // 未获取到数据时，降级
        if (list.Count == 0 && IsFallbackAggTradeImplemented(p))
        {
            // The fallback covers the same from/to window as the stream.
            await FetchAggTradesByChunksAsync(list, from, to, p).ConfigureAwait(false);
        }

        // 聚合
        if (list.Count == 0)
        {
            return [];
        }

        // Candles whose end (Timestamp + Span) is after the window end are removed. For example, a
        // candle starting at 12:00:00 with a 5-second span ends at 12:00:05 and is dropped when to
        // is 12:00:03. The rest are sorted ascending and the last klinesLimit are kept.
        var klines = ChartServiceUtilities
            .AggregateTradesToKlines(list, p.IntervalTimeSpan)
            .Where(x => (DateTimeOffset)(x.Timestamp + x.Span) <= to)
            .OrderBy(x => x.Timestamp)
            .TakeLast(klinesLimit)
            .Select(t =>
            {
                return new Kline(
                    open: (decimal)t.Open,
                    high: (decimal)t.High,
                    low: (decimal)t.Low,
                    close: (decimal)t.Close,
                    start: t.Timestamp,
                    span: t.Span,
                    volume: (decimal)t.Volume,
                    quoteVolume: (decimal)t.QuoteTurnover);
            })
            .ToList();



        return klines;
    }

    /// <summary>
    /// 分块获取聚合交易数据到目标列表。
    /// </summary>
    /// <param name="target">目标列表。</param>
    /// <param name="utcStartTime">UTC 开始时间。</param>
    /// <param name="utcEndTime">UTC 结束时间。</param>
    /// <param name="serviceParams">图表服务参数。</param>
    /// <param name="cancellationToken">取消令牌。</param>
    /// <returns>异步任务。</returns>
    protected async Task FetchAggTradesByChunksAsync(
        List<AggTradeCandle> target,
        DateTimeOffset utcStartTime,
        DateTimeOffset utcEndTime,
        ChartServiceParams serviceParams,
        CancellationToken cancellationToken = default)
    {
        var spec = BuildFallbackAggTradeCandlesSpec(utcStartTime, utcEndTime, serviceParams);

        var err = CreateRestLog(serviceParams, nameof(FetchAggTradesByChunksAsync));
        // A single gateway call with retry covers the whole range. A null result or null Data
        // leaves target unchanged.
        var candles = (await Gateway.CallWithRetryAsync(spec.Call!, cancellationToken, err, spec.IsSuccess, spec.FailureReason).ConfigureAwait(false))?.Data;

        if (candles is not null)
        {
            target.AddRange(candles);
        }
    }

    /// <inheritdoc/>
    protected override async Task DisposeAsyncCore()
    {
        // The base is disposed first. The aggregator is then cleared and set to null, so a later
        // SubscribeInternal falls back to the base subscription.
        await base.DisposeAsyncCore();

        _aggregator?.SetEmitter(null!);
        _aggregator?.Dispose();
        _aggregator = null;
    }
}
