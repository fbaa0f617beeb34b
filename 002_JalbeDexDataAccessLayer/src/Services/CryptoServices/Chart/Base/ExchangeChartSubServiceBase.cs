/*
 * Base for per-exchange chart services. Initialize stores the pair and interval in ServiceParams,
 * and every other operation reads them back through EnsureInitialized, which throws until then.
 * REST reads build a request spec from the subclass and run it through the gateway's retry call,
 * and GetVolumedOhlcAsync merges several such pages into one time-ordered candle list. Live
 * candles come from a socket subscription that the gateway supervises under ServiceGuid. Disposal
 * clears IsRunning so callbacks stop at once, then asks the gateway to stop that Guid's
 * subscriptions.
 */
using CryptoExchange.Net.Interfaces.Clients;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;

public abstract class ExchangeChartSubServiceBase<TRestClient, TSocketClient>(
	IExchangeGateway<TRestClient, TSocketClient> gateway,
	ILogger<IExchangeChartSubService> logger)
	: IExchangeChartSubService, IDisposable
	where TRestClient : class, IRestClient
	where TSocketClient : class, ISocketClient
{
	protected readonly IExchangeGateway<TRestClient, TSocketClient> Gateway = gateway;
	private readonly ILogger<IExchangeChartSubService> _logger = logger;
	/// <summary>
	/// Null until Initialize. A later Initialize replaces it, but a subscription already started
	/// keeps the params it captured.
	/// </summary>
	protected ChartServiceParams? ServiceParams;
	/// <summary>
	/// One per instance; tags this instance's subscriptions at the gateway so DisposeAsyncCore
	/// stops only those.
	/// </summary>
	protected readonly Guid ServiceGuid = Guid.NewGuid();
	/// <summary>
	/// Cleared on disposal. Live updates are checked against it one by one, so updates that arrive
	/// after that are dropped.
	/// </summary>
	protected bool IsRunning = true;

	/// <summary>
	/// Upper bound on klines per REST call; both read methods clamp the requested count to it.
	/// </summary>
	protected abstract int GetMaxKlinesLimit(ChartServiceParams serviceParams);
	protected abstract List<string> GetSupportedIntervalsByApi(CurrencyPair currencyPair);

	/// <summary>
	/// Supplies the call, success test and failure reason for one page of at most klinesLimit
	/// klines ending at utcEndTime.
	/// </summary>
	protected abstract RetryCallSpec<TRestClient, RetryCallResult<List<Kline>>>
		BuildKlinesSpec(DateTimeOffset utcEndTime, int klinesLimit, ChartServiceParams serviceParams);

	protected abstract SubscriptionSpec<TSocketClient, Action<VolumedOHLC>>
		BuildKlineSubscriptionSpec(ChartServiceParams serviceParams);

	// --- IExchangeChartSubService ---

	public virtual void Initialize(CurrencyPair currencyPair, string interval)
	{
		// The base always sets UseAggTrades to false, so UseAggTrades() returns false unless an
		// override sets it otherwise.
		ServiceParams = new ChartServiceParams
		{
			CurrencyPair = currencyPair,
			Interval = interval,
			IntervalTimeSpan = ChartServiceUtilities.ConvertToTimeSpan(interval),
			UseAggTrades = false
		};
	}

	public void BeginUpdating(Action<VolumedOHLC> onUpdate)
	{
		// Returns at once without awaiting; failures, including a missing Initialize, are
		// swallowed inside SubscribeInternal, so the caller gets no error.
		_ = SubscribeInternal(onUpdate);
	}

	public async Task<List<VolumedOHLC>> GetVolumedOhlcAsync(DateTimeOffset utcEndTime,
		int? klinesLimit = null, CancellationToken cancellationToken = default)
	{
		ChartServiceParams serviceParams = EnsureInitialized();
		int resolvedLimit = klinesLimit ?? GetDefaultKlinesLimit(serviceParams);
		// E.g. no explicit limit, default 1000 and exchange max 500 gives 500 per page.
		int minRetrieveAmount = Math.Min(GetMaxKlinesLimit(serviceParams), resolvedLimit);

		// Time covered by one full page; each batch's end time steps back by this span.
		TimeSpan klinePeriod = serviceParams.IntervalTimeSpan * minRetrieveAmount;

		// Request count: single call when caller specified an explicit limit (or historical not
		// supported by this exchange — current-time call only); parallel batched requests otherwise.
		int numRequests = klinesLimit.HasValue
			? 1
			: GetIsHistoricalKlinesSupported(serviceParams)
				? GetKlinesBatchSize(serviceParams)
				: 1;

		// With a one-hour interval, 500 per page and batch size 3, pages end at utcEndTime, 500h
		// earlier and 1000h earlier, so up to 1500 klines.
		Task<List<Kline>>[] requests = Enumerable.Range(0, numRequests)
			.Select(i =>
			{
				DateTimeOffset batchEndTime = utcEndTime.AddTicks(-klinePeriod.Ticks * i);
				return GetKlinesAsync(batchEndTime, minRetrieveAmount, cancellationToken);
			})
			.ToArray();

		// WhenAll keeps request order, so the first page is the newest.
		var pages = await Task.WhenAll(requests).ConfigureAwait(false);
		// Grouping by DateTime keeps the first kline per timestamp, so where pages overlap the
		// newer page's copy wins; the result is then sorted ascending. A failed page contributes
		// nothing and leaves a gap.
		return pages
			.Where(t => t != null)
			.SelectMany(t => t)
			.ToList()
			.GroupBy(k => k.DateTime)
			.Select(g => g.First())
			.OrderBy(k => k.DateTime)
			.ToList()
			.Select(k => new VolumedOHLC(k))
			.ToList();
	}

	public virtual async Task<List<Kline>> GetKlinesAsync(DateTimeOffset utcEndTime, int? klinesLimit = null, CancellationToken cancellationToken = default)
	{
		ChartServiceParams serviceParams = EnsureInitialized();
		int resolvedLimit = klinesLimit ?? GetDefaultKlinesLimit(serviceParams);
		int minRetrieveAmount = Math.Min(GetMaxKlinesLimit(serviceParams), resolvedLimit);

		var wrapLog = CreateRestLog(serviceParams, nameof(GetKlinesAsync));

		var callSpec = BuildKlinesSpec(utcEndTime, minRetrieveAmount, serviceParams);

		try
		{
			// Retries, success checks and failure reasons are handled by the gateway using the
			// spec's delegates; wrapLog receives its messages.
			RetryCallResult<List<Kline>>? result = await Gateway.CallWithRetryAsync(
				callSpec.Call,
				cancellationToken,
				wrapLog,
				callSpec.IsSuccess,
				callSpec.FailureReason).ConfigureAwait(false);

			// A null result or null Data becomes an empty list.
			return result?.Data ?? [];
		}
		catch (OperationCanceledException)
		{
			// A cancelled request is rethrown without stopping live delivery, which other charts
			// sharing this service still receive; disposal stops it.
			throw;
		}
		catch (Exception)
		{
            // Ignored — returns empty list as fallback
        }

		// Reached only after a non-cancellation exception, so callers cannot tell a failed page
		// from an empty one.
		return [];
	}

	public virtual List<string> GetSupportedIntervals()
	{
		ChartServiceParams serviceParams = EnsureInitialized();
		return GetSupportedIntervalsByApi(serviceParams.CurrencyPair);
	}

	public virtual bool IsHistoricalKlinesSupported()
	{
		ChartServiceParams serviceParams = EnsureInitialized();
		return GetIsHistoricalKlinesSupported(serviceParams);
	}

	public bool UseAggTrades()
	{
		return EnsureInitialized().UseAggTrades;
	}

	// --- Subscription infrastructure ---

	protected virtual async Task SubscribeInternal(Action<VolumedOHLC> onUpdate)
	{
		// EnsureInitialized sits inside the try, so an uninitialized service simply never
		// subscribes.
		try
		{
			ChartServiceParams serviceParams = EnsureInitialized();
			var wrapLog = CreateWsLog(serviceParams, nameof(SubscribeInternal));

			var klineSpec = BuildKlineSubscriptionSpec(serviceParams);

			// The gateway receives a factory taking a socket client rather than a finished
			// subscription; ServiceGuid ties it to this instance for StopSubscriptionsAsync.
			await Gateway.SuperviseSubscriptionAsync(
				async socketClient =>
				{
					var result = await klineSpec.Call(socketClient, volumedOhlc =>
					{
						// Checked on every update, so clearing IsRunning silences callbacks even
						// before the socket is stopped.
						if (IsRunning)
							onUpdate(volumedOhlc);
					});

					return result;
				},
				ServiceGuid,
				wrapLog).ConfigureAwait(false);
		}
		catch (Exception)
		{
            // Ignored — subscription is best-effort
        }
	}

	/// <summary>
	/// Number of parallel pages GetVolumedOhlcAsync requests when no explicit limit is given.
	/// </summary>
	protected virtual int GetKlinesBatchSize(ChartServiceParams serviceParams) => 3;

	protected virtual bool GetIsHistoricalKlinesSupported(ChartServiceParams serviceParams) => true;

	/// <summary>
	/// Used when a caller passes no limit; still clamped by GetMaxKlinesLimit.
	/// </summary>
	protected virtual int GetDefaultKlinesLimit(ChartServiceParams serviceParams) => 1000;

	// --- Helpers ---

	protected ChartServiceParams EnsureInitialized()
	{
		// ServiceParams is a nullable struct, so the value is checked with HasValue and returned
		// as a copy.
		if (!ServiceParams.HasValue)
		{
			throw new InvalidOperationException($"{GetType().Name} is not initialized.");
		}

		return ServiceParams.Value;
	}

	/// <summary>
	/// The returned delegate captures the params and action name; a non-null exception logs at
	/// error level, otherwise at information level, with the same structured fields.
	/// </summary>
	protected Action<string, Exception?> CreateRestLog(ChartServiceParams serviceParams, string action)
	{
		return (message, exception) =>
		{
			if (exception != null)
				_logger.LogError(exception,
					"REST action failed. Exchange: {ExchangeType}, Market: {MarketType}, Action: {Action}, Symbol: {Symbol}, Message: {Message}",
					serviceParams.CurrencyPair.ExchangeType.ToString(),
					serviceParams.CurrencyPair.MarketType.ToString(),
					action,
					serviceParams.CurrencyPair.Symbol,
					message);
			else
				_logger.LogInformation(
					"REST action completed. Exchange: {ExchangeType}, Market: {MarketType}, Action: {Action}, Symbol: {Symbol}, Message: {Message}",
					serviceParams.CurrencyPair.ExchangeType.ToString(),
					serviceParams.CurrencyPair.MarketType.ToString(),
					action,
					serviceParams.CurrencyPair.Symbol,
					message);
		};
	}

	/// <summary>
	/// Same shape as CreateRestLog, but messages carry a WS prefix for subscription events.
	/// </summary>
	protected Action<string, Exception?> CreateWsLog(ChartServiceParams serviceParams, string action)
	{
		return (message, exception) =>
		{
			if (exception != null)
				_logger.LogError(exception,
					"WS action failed. Exchange: {ExchangeType}, Market: {MarketType}, Action: {Action}, Symbol: {Symbol}, Message: {Message}",
					serviceParams.CurrencyPair.ExchangeType.ToString(),
					serviceParams.CurrencyPair.MarketType.ToString(),
					action,
					serviceParams.CurrencyPair.Symbol,
					message);
			else
				_logger.LogInformation(
					"WS action completed. Exchange: {ExchangeType}, Market: {MarketType}, Action: {Action}, Symbol: {Symbol}, Message: {Message}",
					serviceParams.CurrencyPair.ExchangeType.ToString(),
					serviceParams.CurrencyPair.MarketType.ToString(),
					action,
					serviceParams.CurrencyPair.Symbol,
					message);
		};
	}

	// --- IDisposable / IAsyncDisposable ---

	public void Dispose()
	{
		// The flag is cleared synchronously so updates stop immediately, while stopping
		// subscriptions runs on the thread pool without being awaited.
		IsRunning = false;
		_ = Task.Run(DisposeAsyncCore);
	}

	public async ValueTask DisposeAsync()
	{
		IsRunning = false;
		await DisposeAsyncCore();
	}

	protected virtual async Task DisposeAsyncCore()
	{
		// Falls back to "unknown" when disposal happens before Initialize.
		string exchangeName = ServiceParams?.CurrencyPair.ExchangeType.ToString() ?? "unknown";
		// The continuation runs for any outcome and only logs a fault, so a failed stop never
		// throws out of disposal.
		await Gateway.StopSubscriptionsAsync(ServiceGuid)
			.ContinueWith(task => { if (task.Exception != null) _logger.LogError(task.Exception, "Failed to stop " + exchangeName + " subscriptions"); })
			.ConfigureAwait(false);
		GC.SuppressFinalize(this);
	}
}
