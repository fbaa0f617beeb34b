/*
 * Streams live trade ticks for one currency pair from an exchange-specific sub-service and
 * backfills older trades page by page, feeding both into a shared MinuteAggregator. The
 * constructor turns the exchange type and the user's paywall access into a history window and a
 * sub-service. BeginUpdating starts two loops it does not await: a live subscription that restarts
 * with backoff when it ends or fails, and a backfill that walks backward in time until it passes
 * the window's lower bound. StopAsync awaits both stored tasks and then unsubscribes, so the
 * caller's cancellation token must be cancelled first.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.OrderBook;
using JalbeDex.ApplicationCore.Extensions;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Paywall;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Primitives.Responses;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.ClusterServices;
using JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook.SubServices;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Phemex;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;

/// <summary>
/// Subscribes to live trade ticks for the given pair and handles paying user access.
/// </summary>
public class ExchangeTradeTicksService : IDisposable, IPaywallAware
{
	#region Variables

	private readonly ExchangeTradeTicksSubService _exchangeTradeTicksSubService;
	/// <summary>
	/// Lower bound, in Unix milliseconds, that backfill must reach before it stops; set by
	/// BeginUpdating and read by the backfill loop.
	/// </summary>
	private long _earliestEventTime;
	private readonly TimeSpan _maxHistoryDuration;
	private readonly ILogger<ExchangeTradeTicksService> _logger;
	private readonly PaywallAccessCoordinator _paywallAccessCoordinator;
	/// <summary>
	/// Snapshot of paywall access taken in the constructor; it stays false for exchanges whose
	/// branch never reads HasAccess, and later access changes do not update it.
	/// </summary>
	private bool _hasValue;
	private readonly MinuteAggregator _minuteAggregator;

	/// <summary>
	/// Assigned by BeginUpdating and invoked once per backfilled page with that page's oldest and
	/// newest event times.
	/// </summary>
	public Action<long, long>? OnHistoricalMinutesAdded;
	/// <summary>
	/// Tasks of the live restart loop and the backfill loop; both start completed so StopAsync can
	/// await them even if BeginUpdating never ran or returned before starting the backfill.
	/// </summary>
	private Task _runCts = Task.CompletedTask;
	private Task _runTradeCts = Task.CompletedTask;

	#endregion

	#region Constructor

	public ExchangeTradeTicksService(
		CurrencyPair currencyPair,
		ConnectionsConfigurationService connectionsConfigurationService,
		AppConfiguration appConfiguration,
		CreatePaywallAccessCoordinator createPaywallAccessCoordinator,
		ECC ecc,
		LighterMarketDataClient lighterClient,
		PhemexMarketDataClient phemexClient,
		AggTradeClient agg,
		ILogger<ExchangeTradeTicksService> logger)
	{
		_logger = logger;
		var orderBookSettings = appConfiguration.OrderBookGenericConfiguration;
		// The tick size is validated into a precision, and that precision sets the price scale the
		// aggregator uses for this pair.
		var precision = TradeUtilities.ValidatePrecision(currencyPair.TickSize);
		var scale = MinuteAggregatorUtils.GetPriceScale(precision);
		_minuteAggregator = new MinuteAggregator(currencyPair, scale);
		_paywallAccessCoordinator = createPaywallAccessCoordinator.Invoke(this, null);

		// With access, most exchanges get the full configured MaxTickHistoryPreload hours; without
		// it they get at most 2 hours (OKX 30 minutes, HyperLiquid and Aster none). Upbit is
		// capped at 2 hours regardless of access. Exchanges with a zero window and no HasAccess
		// read leave _hasValue false.
		switch (currencyPair.ExchangeType)
		{
			case CommonExchangeType.Binance:
				{
					_hasValue = _paywallAccessCoordinator.HasAccess;
					_maxHistoryDuration = _hasValue ? 
						TimeSpan.FromHours(orderBookSettings.MaxTickHistoryPreload) : 
						TimeSpan.FromHours(Math.Min(orderBookSettings.MaxTickHistoryPreload, 2));
					break;
				}
			case CommonExchangeType.Bybit:
				{
					_hasValue = _paywallAccessCoordinator.HasAccess;
					_maxHistoryDuration = _hasValue ?
						TimeSpan.FromHours(orderBookSettings.MaxTickHistoryPreload) :
						TimeSpan.FromHours(Math.Min(orderBookSettings.MaxTickHistoryPreload, 2));
					break;
				}
			case CommonExchangeType.OKX:
				{
					_hasValue = _paywallAccessCoordinator.HasAccess;
					_maxHistoryDuration = _hasValue ?
						TimeSpan.FromHours(orderBookSettings.MaxTickHistoryPreload) :
						TimeSpan.FromMinutes(30);
					break;
				}
			case CommonExchangeType.Kucoin:
				{
					_hasValue = _paywallAccessCoordinator.HasAccess;
					_maxHistoryDuration = _hasValue ?
						TimeSpan.FromHours(orderBookSettings.MaxTickHistoryPreload) :
						TimeSpan.FromHours(Math.Min(orderBookSettings.MaxTickHistoryPreload, 2));
					break;
				}
			case CommonExchangeType.Gate:
				{
					_hasValue = _paywallAccessCoordinator.HasAccess;
					_maxHistoryDuration = _hasValue ?
						TimeSpan.FromHours(orderBookSettings.MaxTickHistoryPreload) :
						TimeSpan.FromHours(Math.Min(orderBookSettings.MaxTickHistoryPreload, 2));
					break;
				}
			case CommonExchangeType.Bitget:
				{
					_hasValue = _paywallAccessCoordinator.HasAccess;
					_maxHistoryDuration = _hasValue ?
						TimeSpan.FromHours(orderBookSettings.MaxTickHistoryPreload) :
						TimeSpan.FromHours(Math.Min(orderBookSettings.MaxTickHistoryPreload, 2));
					break;
				}
			case CommonExchangeType.Mexc:
				{
					_hasValue = _paywallAccessCoordinator.HasAccess;
					_maxHistoryDuration = _hasValue ?
						TimeSpan.FromHours(orderBookSettings.MaxTickHistoryPreload) :
						TimeSpan.FromHours(Math.Min(orderBookSettings.MaxTickHistoryPreload, 2));
					break;
				}
			case CommonExchangeType.HTX:
				{
					_maxHistoryDuration = TimeSpan.Zero;
					break;
				}
			case CommonExchangeType.HyperLiquid:
				{
					_hasValue = _paywallAccessCoordinator.HasAccess;
					_maxHistoryDuration = _hasValue ?
						TimeSpan.FromHours(orderBookSettings.MaxTickHistoryPreload) :
						TimeSpan.Zero;
					break;
				}
			case CommonExchangeType.Upbit:
				{
					_maxHistoryDuration = TimeSpan.FromHours(Math.Min(orderBookSettings.MaxTickHistoryPreload, 2));
					break;
				}
			case CommonExchangeType.BingX:
				{
					_maxHistoryDuration = TimeSpan.Zero;
					break;
				}
			case CommonExchangeType.Aster:
				{
					_hasValue = _paywallAccessCoordinator.HasAccess;
					_maxHistoryDuration = _hasValue ?
						TimeSpan.FromHours(orderBookSettings.MaxTickHistoryPreload) :
						TimeSpan.Zero;
					break;
				}
			case CommonExchangeType.Lighter:
				{
					_hasValue = _paywallAccessCoordinator.HasAccess;
					_maxHistoryDuration = _hasValue ?
						TimeSpan.FromHours(orderBookSettings.MaxTickHistoryPreload) :
						TimeSpan.FromHours(Math.Min(orderBookSettings.MaxTickHistoryPreload, 2));
					break;
				}
			case CommonExchangeType.Bitmart:
				{
					_maxHistoryDuration = TimeSpan.Zero;
					break;
				}
			case CommonExchangeType.Blofin:
				_maxHistoryDuration = TimeSpan.Zero;
				break;
			case CommonExchangeType.Phemex:
				_maxHistoryDuration = TimeSpan.Zero;
				break;
			case CommonExchangeType.CryptoCom:
				_maxHistoryDuration = TimeSpan.Zero;
				break;
			case CommonExchangeType.Coinbase:
				_maxHistoryDuration = TimeSpan.Zero;
				break;
			case CommonExchangeType.Kraken:
				_maxHistoryDuration = TimeSpan.Zero;
				break;
		}

		// Chooses the exchange-specific sub-service that does the real fetching and subscribing.
		// Only some of them receive the shared agg client, and Lighter and Phemex use their own
		// injected clients instead of ecc.
		switch (currencyPair.ExchangeType)
		{
			case CommonExchangeType.Binance:
				_exchangeTradeTicksSubService = new BinanceTradeTicksSubService(
					ecc.Binance(ExchangeClientVariant.TradeTicks).Rest,
					ecc.Binance(ExchangeClientVariant.TradeTicks).Socket,
					agg,
					_logger);
				break;
			case CommonExchangeType.Bybit:
				_exchangeTradeTicksSubService = new BybitTradeTicksSubService(
					ecc.Bybit(ExchangeClientVariant.TradeTicks).Rest,
					ecc.Bybit(ExchangeClientVariant.TradeTicks).Socket,
					agg,
					_logger);
				break;
			case CommonExchangeType.OKX:
				_exchangeTradeTicksSubService = new OkxTradeTicksSubService(
					ecc.OKX(ExchangeClientVariant.TradeTicks).Rest,
					ecc.OKX(ExchangeClientVariant.TradeTicks).Socket,
					agg,
					_logger);
				break;
			case CommonExchangeType.Kucoin:
				_exchangeTradeTicksSubService = new KucoinTradeTicksSubService(
					ecc.Kucoin(ExchangeClientVariant.TradeTicks).Rest,
					ecc.Kucoin(ExchangeClientVariant.TradeTicks).Socket,
					agg,
					_logger);
				break;
			case CommonExchangeType.Gate:
				_exchangeTradeTicksSubService = new GateTradeTicksSubService(
					ecc.Gate(ExchangeClientVariant.TradeTicks).Rest,
					ecc.Gate(ExchangeClientVariant.TradeTicks).Socket,
					agg,
					_logger);
				break;
			case CommonExchangeType.Bitget:
				_exchangeTradeTicksSubService = new BitgetTradeTicksSubService(
					ecc.Bitget(ExchangeClientVariant.TradeTicks).Rest,
					ecc.Bitget(ExchangeClientVariant.TradeTicks).Socket,
					agg,
					_logger);
				break;
			case CommonExchangeType.Mexc:
				_exchangeTradeTicksSubService = new MexcTradeTicksSubService(
					ecc.Mexc(ExchangeClientVariant.TradeTicks).Rest,
					ecc.Mexc(ExchangeClientVariant.TradeTicks).Socket,
					agg,
					_logger);
				break;
			case CommonExchangeType.HTX:
				_exchangeTradeTicksSubService = new HtxTradeTicksSubService(
					ecc.HTX(ExchangeClientVariant.TradeTicks).Rest,
					ecc.HTX(ExchangeClientVariant.TradeTicks).Socket,
					_logger);
				break;
			case CommonExchangeType.HyperLiquid:
				_exchangeTradeTicksSubService = new HyperliquidTradeTicksSubService(
					ecc.HyperLiquid(ExchangeClientVariant.TradeTicks).Rest,
					ecc.HyperLiquid(ExchangeClientVariant.TradeTicks).Socket,
					agg,
					_logger);
				break;
			case CommonExchangeType.Upbit:
				_exchangeTradeTicksSubService = new UpbitTradeTicksSubService(
					ecc.Upbit(ExchangeClientVariant.TradeTicks).Rest,
					ecc.Upbit(ExchangeClientVariant.TradeTicks).Socket,
					_logger);
				break;
			case CommonExchangeType.BingX:
				_exchangeTradeTicksSubService = new BingxTradeTicksSubService(
					ecc.BingX(ExchangeClientVariant.TradeTicks).Rest,
					ecc.BingX(ExchangeClientVariant.TradeTicks).Socket,
					_logger);
				break;
			case CommonExchangeType.Aster:
				_exchangeTradeTicksSubService = new AsterTradeTicksSubService(
					ecc.Aster(ExchangeClientVariant.TradeTicks).Rest,
					ecc.Aster(ExchangeClientVariant.TradeTicks).Socket,
					agg,
					_logger);
				break;
			case CommonExchangeType.Lighter:
                _exchangeTradeTicksSubService = new LighterTradeTicksSubService(
                    lighterClient,
                    agg,
                    _logger);
				break;
			case CommonExchangeType.Bitmart:
				_exchangeTradeTicksSubService = new BitmartTradeTicksSubService(
					 ecc.Bitmart(ExchangeClientVariant.TradeTicks).Rest,
					 ecc.Bitmart(ExchangeClientVariant.TradeTicks).Socket,
					 _logger);
				break;
			case CommonExchangeType.Blofin:
				_exchangeTradeTicksSubService = new BlofinTradeTicksSubService(
					ecc.Blofin(ExchangeClientVariant.TradeTicks).Rest,
					ecc.Blofin(ExchangeClientVariant.TradeTicks).Socket,
					_logger);
				break;
			case CommonExchangeType.Phemex:
				_exchangeTradeTicksSubService = new PhemexTradeTicksSubService(
				    phemexClient,
                    _logger);
                break;
			case CommonExchangeType.CryptoCom:
				_exchangeTradeTicksSubService = new CryptoComTradeTicksSubService(
					ecc.CryptoCom(ExchangeClientVariant.TradeTicks).Rest,
					ecc.CryptoCom(ExchangeClientVariant.TradeTicks).Socket,
					_logger);
				break;
			case CommonExchangeType.Coinbase:
				_exchangeTradeTicksSubService = new CoinbaseTradeTicksSubService(
					ecc.Coinbase(ExchangeClientVariant.TradeTicks).Rest,
					ecc.Coinbase(ExchangeClientVariant.TradeTicks).Socket,
					_logger);
				break;
			case CommonExchangeType.Kraken:
				_exchangeTradeTicksSubService = new KrakenTradeTicksSubService(
					ecc.Kraken(ExchangeClientVariant.TradeTicks).Rest,
					ecc.Kraken(ExchangeClientVariant.TradeTicks).Socket,
					_logger);
				break;
			// For any exchange type not listed here the constructor returns without assigning a
			// sub-service.
			default:
				return;
		}
	}

	#endregion

	#region Begin updating trade ticks

	/// <summary>
	/// Starts the live subscription at once, then either decides the existing data already covers
	/// the history window or starts the backfill. existingUpdates is (earliest, latest) in Unix
	/// milliseconds.
	/// </summary>
	public void BeginUpdating(
		CurrencyPair currencyPair, 
		Action<List<GenericTradeResponse>> refreshTradeTicks, 
		Action<long, long>? onHistoricalUpdate,
		(long, long)? existingUpdates,
		CancellationToken token)
	{
		OnHistoricalMinutesAdded = onHistoricalUpdate;
		var cancellationToken = token;
		// Separate log contexts keep live-subscription messages apart from historical-backfill
		// messages.
		var ctx = new TicksLogCtx(currencyPair.ExchangeType, currencyPair.MarketType, VerbTicks.SubscribeTrade, currencyPair.Symbol);
		var ctx2 = new TicksLogCtx(currencyPair.ExchangeType, currencyPair.MarketType, VerbTicks.SubscribeHistoricalTrade, currencyPair.Symbol);
		_logger.TicksInfo(ctx, InfoTicks.TradeTickTimeframeLimit, _maxHistoryDuration);

		if (existingUpdates != null)
		{
			var (earliestEventTime, latestEventTime) = existingUpdates.Value;
			_logger.TicksInfo(ctx, InfoTicks.AvailableDataRange,
				earliestEventTime, DateTimeOffset.FromUnixTimeMilliseconds(earliestEventTime).UtcDateTime,
				latestEventTime, DateTimeOffset.FromUnixTimeMilliseconds(latestEventTime).UtcDateTime);
		}
		else
		{
			_logger.TicksInfo(ctx, InfoTicks.NoExistingKlineData);
		}

		// The live stream runs inside the restart loop: each received batch goes into the
		// aggregator's live path and is then passed on to refreshTradeTicks. Before every restart,
		// all subscriptions are dropped so the next run can subscribe again.
		_runCts = this.BeginUpdatingHistoricalAsync(ctx, InfoTicks.TradeTicks, async (cancellationToken) =>
		{
			await _exchangeTradeTicksSubService.BeginUpdatingTradeTicksAsync(currencyPair, (ticks) =>
			{
				foreach (var tick in ticks)
				{
					// Quantity is converted to double because that is the aggregator's input type.
					_minuteAggregator.OnTrade(tick.IsMarketMaker, tick.Price, (double)tick.Quantity, tick.EventTime);
				}

				refreshTradeTicks(ticks);
			}, cancellationToken);
		}, async () =>
		{
			_logger.TicksWarn(ctx, WarnTicks.Reconnecting);
			await _exchangeTradeTicksSubService.UnsubscribeAllAsync().ConfigureAwait(false);
			_logger.TicksWarn(ctx, WarnTicks.Reconnected);
		}, cancellationToken);

		// Backfill resumes from the oldest tick already held (Item1) and moves backward; null
		// makes the sub-service start from its newest history.
		DateTime? existingEndTimeUtc = existingUpdates != null ?
			DateTimeOffset.FromUnixTimeMilliseconds(existingUpdates.Value.Item1).UtcDateTime :
			null;

		if (existingUpdates != null)
		{
			// The window is measured back from the newest existing tick. Example: latest 12:00
			// with a 2-hour window gives 10:00; if the existing data already starts at 09:30,
			// 09:30 <= 10:00, so no backfill is started.
			_earliestEventTime = (DateTimeOffset.FromUnixTimeMilliseconds(existingUpdates.Value.Item2) - _maxHistoryDuration).ToUnixTimeMilliseconds();
			_logger.TicksInfo(ctx2, InfoTicks.ExistingUpdateFound, _earliestEventTime, DateTimeOffset.FromUnixTimeMilliseconds(_earliestEventTime).UtcDateTime);

			if (existingUpdates.Value.Item1 <= _earliestEventTime)
			{
				_logger.TicksInfo(ctx2, InfoTicks.ExistingUpdateDataSufficient, existingUpdates.Value.Item1, _earliestEventTime);
				return;
			}
		}
		else
		{
			// With no existing data the window is measured back from now. A zero window puts the
			// bound at the current time, so backfill ends after the first page whose oldest tick
			// is older than that.
			_earliestEventTime = (DateTimeOffset.UtcNow - _maxHistoryDuration).ToUnixTimeMilliseconds();
			_logger.TicksInfo(ctx2, InfoTicks.CalculatedEarliestTimeBasedOnDuration, _earliestEventTime, DateTimeOffset.FromUnixTimeMilliseconds(_earliestEventTime).UtcDateTime);
		}

		_logger.TicksInfo(ctx2, InfoTicks.StartingHistoricalTradeUpdate, existingEndTimeUtc);

		// The backfill overload runs without being awaited; UpdateTradeHistoricals handles each
		// page.
		_runTradeCts = this.BeginUpdatingHistoricalAsync(currencyPair, UpdateTradeHistoricals, existingEndTimeUtc, cancellationToken);
	}

	#endregion

	#region Update Trade Historical

	public MinuteAggregator MinuteAggregator => _minuteAggregator;

	/// <summary>
	/// Handles one backfilled page by feeding it to the aggregator's historical path and then
	/// reporting its time span.
	/// </summary>
	private void UpdateTradeHistoricals(List<GenericTradeResponse> ticks)
	{
		if (ticks == null || ticks.Count == 0)
			return;

		// Sort descending so the newest tick comes first
		ticks.Sort((a, b) => b.EventTime.CompareTo(a.EventTime));

		var lastSynthesized = ticks[^1].EventTime; // oldest
		var firstSynthesized = ticks[0].EventTime; // newest

		foreach (var tick in ticks)
		{
			_minuteAggregator.OnHistoricalTrade(tick.IsMarketMaker, tick.Price, (double)tick.Quantity, tick.EventTime);
		}

		// Reported as (oldest, newest), the same order the callback receives from BeginUpdating's
		// caller.
		OnHistoricalMinutesAdded?.Invoke(lastSynthesized, firstSynthesized);
	}

	/// <summary>
	/// Asynchronously retrieves and processes historical trade tick data for a specified currency pair within a
	/// specified time range.
	/// </summary>
	/// <remarks>This method continuously retrieves historical trade data in paginated fashion until all
	/// specified data is fetched, the cancellation token is triggered, or an unrecoverable error occurs.
	/// Exceptions such as OperationCanceledException and ObjectDisposedException are caught and
	/// logged internally, allowing graceful shutdown behavior.</remarks>
	/// <param name="currencyPair">The currency pair for which to fetch historical trade ticks.</param>
	/// <param name="onTradeTicks">Callback receiving each fetched page of trade ticks.</param>
	/// <param name="existingUpdatesEndTime">The UTC time up to which existing trade data should be included, or null to fetch from the earliest available
	/// data.</param>
	/// <param name="cancellationToken">A cancellation token used to signal that the asynchronous operation should be canceled.</param>
	/// <returns>A task that represents the asynchronous operation. The task completes when all available historical trade ticks
	/// for the specified currency pair have been processed, the operation is canceled, or an error occurs.</returns>
	private async Task BeginUpdatingHistoricalAsync(
		CurrencyPair currencyPair,
		Action<List<GenericTradeResponse>> onTradeTicks,
		DateTime? existingUpdatesEndTime,
		CancellationToken cancellationToken)
	{
		// Each sub-service supplies its own pre- and post-request delays so page fetches respect
		// that exchange's pacing.
		var pacing = _exchangeTradeTicksSubService.GetBackfillPacing();
		var jitter = new Random();

		var ctx = new TicksLogCtx(currencyPair.ExchangeType, currencyPair.MarketType, VerbTicks.SubscribeHistoricalTrade, currencyPair.Symbol);
		_logger.TicksInfo(ctx, InfoTicks.StartingHistoricalTradeUpdate, existingUpdatesEndTime);

		int totalPages = 0;
		int totalTicks = 0;
		try
		{
			while (!cancellationToken.IsCancellationRequested)
			{
				try
				{
					// A random 0–499 ms is added to the pre-delay.
					if (pacing.PreDelay > TimeSpan.Zero)
						await Task.Delay(pacing.PreDelay + TimeSpan.FromMilliseconds(jitter.Next(0, 500)), cancellationToken);

					// The cursor existingUpdatesEndTime and the access snapshot are passed to the
					// sub-service, which decides how a page relative to that cursor is fetched.
					var ticks = await _exchangeTradeTicksSubService.GetAggregatedTradeHistoryAsync(
						currencyPair,
						existingUpdatesEndTime,
						_hasValue,
						cancellationToken);
					// An empty or null page is read as the end of available history.
					if (ticks == null || ticks.Count == 0)
					{
						_logger.TicksInfo(ctx, InfoTicks.NoMoreHistoricalTradeData);
						break;
					}

					onTradeTicks(ticks);

					totalPages++;
					totalTicks += ticks.Count;

					// Progress is logged every 20 pages, for example after pages 20, 40 and 60.
					if (totalPages % 20 == 0)
					{
						_logger.TicksDebug(ctx, DebugTicks.HistoricalTradePageProgress,
							totalPages,
							totalTicks, 
							Math.Min(ticks[0].EventTime, ticks[^1].EventTime)
							);
					}

					// Taking the smaller of the two ends gives the oldest tick whichever way the
					// page is sorted. After UpdateTradeHistoricals it is newest-first, so this is
					// ticks[^1].
					long lastProcessedEventTime = Math.Min(ticks[0].EventTime, ticks[^1].EventTime);

					// Stops once the page goes past the lower bound, or when the user had access
					// at construction and has since lost it; users who never had access are
					// limited only by the shorter window.
					if (lastProcessedEventTime < _earliestEventTime ||
						(_hasValue == true && !_paywallAccessCoordinator.HasAccess))
					{
						_logger.TicksInfo(ctx,
							InfoTicks.HistoricalTradeReachedEarliestTime,
							_earliestEventTime);
						break;
					}

					var lastProcessedDate = DateTimeOffset
						.FromUnixTimeMilliseconds(lastProcessedEventTime);
					// Moves the cursor back to the oldest tick just processed, so the next request
					// continues from there.
					existingUpdatesEndTime = lastProcessedDate.UtcDateTime;

					// The post-delay jitter is 0–249 ms. With no post-delay, Task.Yield still
					// returns control between pages.
					if (pacing.PostDelay > TimeSpan.Zero)
						await Task.Delay(pacing.PostDelay + TimeSpan.FromMilliseconds(jitter.Next(0, 250)), cancellationToken);
					else
						await Task.Yield();
				}
				catch (OperationCanceledException) { _logger.TicksInfo(ctx, InfoTicks.HistoricalTradeCancelled); break; }
				catch (ObjectDisposedException ex) { _logger.TicksError(ctx, ex, ErrorTicks.ObjectDisposed); break; }
				catch (Exception ex)
				{
					// Any other failure is logged, and the same cursor is retried after 500 ms, so
					// a failing page is retried for as long as the token stays uncancelled.
					_logger.TicksError(ctx, ex, ErrorTicks.FetchBatchRetryDelay);
					try { await Task.Delay(TimeSpan.FromMilliseconds(500), cancellationToken); }
					catch (OperationCanceledException) { break; }
				}
			}
		}
		finally
		{
			// Runs on every exit path, including cancellation and disposal, so the page and tick
			// totals are always logged.
			_logger.TicksInfo(ctx, InfoTicks.HistoricalTradeTickFetchCompleted, totalPages, totalTicks);
		}
	}

	/// <summary>
	/// Returns a random delay below an exponential ceiling. The exponent is capped at 10 before
	/// Math.Pow and the result is capped at max. Example with base 250 ms and max 5 s: attempt 1
	/// gives a ceiling of 500 ms, attempt 3 gives 2000 ms, and attempt 5 gives 8000 ms, capped to
	/// 5000 ms. The drawn value lies in [0, ceiling − 1], and Math.Max keeps the upper bound at
	/// least 1.
	/// </summary>
	private static TimeSpan ComputeBackoffWithJitter(
		int attempt,
		TimeSpan @base,
		TimeSpan max,
		Random jitter)
	{
		// Exponential: base * 2^attempt, capped
		var exp = Math.Min(attempt, 10); // avoid overflow
		double raw = @base.TotalMilliseconds * Math.Pow(2, exp);
		raw = Math.Min(raw, max.TotalMilliseconds);

		// Full jitter: random in [0, raw]
		int ms = jitter.Next(0, (int)Math.Max(1, raw));
		return TimeSpan.FromMilliseconds(ms);
	}

	/// <summary>
	/// Runs onRun repeatedly until the token is cancelled. A normal return or any exception counts
	/// as a stream end, followed by cleanup and a backoff delay. This loop only exits through
	/// cancellation.
	/// </summary>
	private async Task BeginUpdatingHistoricalAsync(
		TicksLogCtx ctx,
		string label,
		Func<CancellationToken, Task> onRun,
		Func<Task>? onBeforeRestart,
		CancellationToken cancellationToken)
	{
		var jitter = new Random();
		int attempt = 0;

		while (!cancellationToken.IsCancellationRequested)
		{
			try
			{
				await onRun(cancellationToken).ConfigureAwait(false);

				// A run that returns because of cancellation ends the loop quietly; any other
				// return is an unexpected end of stream and gets logged.
				if (cancellationToken.IsCancellationRequested)
					break;

				_logger.TicksError(ctx, null, ErrorTicks.StreamEnded, label);
			}
			catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
			{
				break;
			}
			catch (Exception ex)
			{
				// This also catches OperationCanceledException thrown while the outer token is not
				// cancelled, so such a cancellation is treated as a failure and restarted.
				_logger.TicksCritical(ctx, ex, ErrorTicks.StreamFailed, label);
			}

			try
			{
				// Cleanup failures are logged but never stop the loop, so a restart still happens.
				if (onBeforeRestart != null)
					await onBeforeRestart().ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				_logger.TicksError(ctx, ex, ErrorTicks.OnBeforeRestartCleanup, label);
			}

			// attempt is never reset, even after a run that succeeded for a long time. From
			// attempt 5 on, every delay is drawn from 0–5000 ms.
			attempt++;
			var delay = ComputeBackoffWithJitter(
				attempt: attempt,
				@base: TimeSpan.FromMilliseconds(250),
				max: TimeSpan.FromSeconds(5),
				jitter: jitter);

			try
			{
				await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
			}
			catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
			{
				break;
			}
		}
	}

	#endregion

	#region Stop Updating & Dispose

	/// <summary>
	/// Stops active operations and providers.
	/// </summary>
	public async Task StopAsync()
	{
		try
		{
			// Both loops end only on cancellation, so these awaits return only after the token
			// given to BeginUpdating has been cancelled. Exceptions are swallowed so shutdown
			// always continues.
			await _runCts.ConfigureAwait(false);
		}
		catch { }

		try
		{
			await _runTradeCts.ConfigureAwait(false);
		}
		catch { }

		try
		{
			// Unsubscribing comes after the loops have ended, so the restart loop cannot subscribe
			// again afterwards; Clear then runs even if unsubscribing threw.
			await _exchangeTradeTicksSubService.UnsubscribeAllAsync().ConfigureAwait(false);
		}
		catch { }
		_exchangeTradeTicksSubService.Clear();
	}

	public void Dispose()
	{
		// Blocks synchronously on StopAsync and so inherits its need for a cancelled token; the
		// sub-service and aggregator are disposed only after the loops have stopped.
		_paywallAccessCoordinator.Dispose();
		StopAsync().GetAwaiter().GetResult();
		_exchangeTradeTicksSubService.Dispose();
		_minuteAggregator.Dispose();
	}

	#endregion

	#region IPaywallAware Implementation

	/// <summary>
	/// Access changes are not acted on here; the backfill loop instead reads HasAccess directly
	/// after each page.
	/// </summary>
	public Task SetAccessAsync(bool currentAccess, bool previousAccess)
	{
		return Task.CompletedTask;
	}

	#endregion
}
