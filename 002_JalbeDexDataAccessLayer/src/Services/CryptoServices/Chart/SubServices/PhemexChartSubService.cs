/*
 * Supplies chart candles for one Phemex currency pair: live updates through a kline subscription,
 * and historical candles through REST calls on the market data client. Initialize must come first,
 * because until it sets the pair BeginUpdating does nothing and the fetch methods return empty
 * lists. Both paths turn each exchange candle into a Kline with a UTC timestamp, the interval's
 * TimeSpan and a volume scaled for the pair, using the interval chosen in Initialize. The
 * subscription, the cancellation source and the isActive flag are shared state that disposal tears
 * down; Dispose does this in the background, while DisposeAsync waits for it.
 */
#nullable enable

using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Phemex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.SubServices
{
	/// <summary>
	/// Chart subservice for Phemex exchange.
	/// Handles live chart updates through a kline subscription and historical kline fetching using REST API.
	/// </summary>
	public sealed class PhemexChartSubService : IExchangeChartSubService, IDisposable
	{
		/// <summary>
		/// Ordinal comparison makes matching case-sensitive, so "1H" is not accepted and falls back
		/// to "5m" in Initialize.
		/// </summary>
		private static readonly HashSet<string> SPhemexSupportedIntervals = new(StringComparer.Ordinal)
        {
            "1m",
            "3m",
            "5m",
            "15m",
            "30m",
            "1h",
            "4h",
            "1d",
            "1w"
        };

        private readonly PhemexMarketDataClient client;
		private readonly ILogger<IExchangeChartSubService> logger;

		private CurrencyPair? currencyPair;
		private string interval = "5m";
		private CancellationTokenSource? updateCts;
		private IDisposable? subscription;
		/// <summary>
		/// Set to false only by disposal and never set back, so live callbacks stay silent after
		/// disposal.
		/// </summary>
		private bool isActive = true;

		public PhemexChartSubService(PhemexMarketDataClient client, ILogger<IExchangeChartSubService> logger)
		{
			this.client = client;
			this.logger = logger;
		}

		public void Initialize(CurrencyPair currencyPair, string interval)
		{
			this.currencyPair = currencyPair;
			// An unsupported value such as "2h" is replaced by "5m" rather than rejected.
			this.interval = this.GetSupportedIntervals().Contains(interval) ? interval : "5m";
		}

		public void BeginUpdating(Action<VolumedOHLC> onUpdate)
		{
			if (this.currencyPair == null) return;

			// Tears down any earlier subscription first, so calling this again replaces the live
			// feed instead of adding a second one.
			this.subscription?.Dispose();
			this.updateCts?.Cancel();
			this.updateCts?.Dispose();

			this.updateCts = new CancellationTokenSource();
			var _ = this.updateCts.Token;

			// The callback captures this local, so a later Initialize does not change the pair
			// used to scale volumes of the running subscription.
			var currencyPair = this.currencyPair;
			TimeSpan intervalTimeSpan = ChartServiceUtilities.ConvertToTimeSpan(this.interval);

			// Subscribe to klines for the given interval.
			this.subscription = this.client.SubscribeKlines(
				currencyPair.Symbol,
				this.interval,
				currencyPair.MarketType == MarketType.Futures,
				candle =>
				{
					// Drops candles that arrive after disposal has started.
					if (!this.isActive) return;
					// Phemex candle times are Unix seconds and are turned into UTC DateTime
					// values.
					var timestamp = DateTimeOffset.FromUnixTimeSeconds(candle.TimestampUnixSec).UtcDateTime;
					var quantity = candle.Volume.GetQuantityWithMultiplier(currencyPair);
					var kline = new Kline(candle.Open, candle.High, candle.Low, candle.Close, timestamp, intervalTimeSpan, quantity, candle.QuoteTurnover);
					onUpdate(new VolumedOHLC(kline));
				});
		}

		public async Task<List<VolumedOHLC>> GetVolumedOhlcAsync(DateTimeOffset utcEndTime, int? klinesLimit = null, CancellationToken cancellationToken = default)
		{
			try
			{
				var klines = await this.GetKlinesAsync(utcEndTime, klinesLimit, cancellationToken).ConfigureAwait(false);
				return klines?.Select(k => new VolumedOHLC(k)).ToList()!;
			}
			catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
			{
				// Cancellation requested by the caller yields an empty list instead of an
				// exception.
				return new List<VolumedOHLC>();
			}
			catch (Exception ex)
			{
				// Any other failure is logged at debug level and also yields an empty list, so
				// callers cannot tell an error from an empty history.
				this.logger.LogDebug(ex, "Failed to get volumed OHLC.");
				return new List<VolumedOHLC>();
			}
		}

		public async Task<List<Kline>> GetKlinesAsync(DateTimeOffset utcEndTime, int? klinesLimit = null, CancellationToken cancellationToken = default)
		{
			if (this.currencyPair == null) return new List<Kline>();

			var currencyPair = this.currencyPair;
			// No limit gives 500; values are held within 1..1000, so 0 becomes 1 and 5000 becomes
			// 1000.
			var limit = Math.Clamp(klinesLimit ?? 500, 1, 1000);

			IReadOnlyList<PhemexCandle> candles;
			try
			{
				// Futures pairs are read from the perpetual candle endpoint, and every other
				// market type from the spot endpoint.
				if (currencyPair.MarketType == MarketType.Futures)
					candles = await this.client.GetPerpetualCandlesAsync(
						currencyPair.Symbol,
						this.interval,
						limit,
						utcEndTime,
						cancellationToken).ConfigureAwait(false);
				else
					candles = await this.client.GetSpotCandlesAsync(
						currencyPair.Symbol,
						this.interval,
						limit,
						utcEndTime,
						cancellationToken).ConfigureAwait(false);
			}
			catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
			{
				return new List<Kline>();
			}
			catch (Exception ex)
			{
				this.logger.LogDebug(ex, "Failed to get klines for symbol {Symbol}.", currencyPair.Symbol);
				return new List<Kline>();
			}

			TimeSpan intervalTimeSpan = ChartServiceUtilities.ConvertToTimeSpan(this.interval);

			// Sorting by time returns candles oldest first, whatever order the API sent them in.
			var klines = candles.Select(c =>
			{
				var timestamp = DateTimeOffset.FromUnixTimeSeconds(c.TimestampUnixSec).UtcDateTime;
				var quantity = c.Volume.GetQuantityWithMultiplier(currencyPair);
				return new Kline(c.Open, c.High, c.Low, c.Close, timestamp, intervalTimeSpan, quantity, c.QuoteTurnover);
			}).OrderBy(k => k.DateTime)
			  .ToList();

			return klines;
		}

		/// <summary>
		/// Gets list of supported intervals
		/// </summary>
		public List<string> GetSupportedIntervals()
		{
			// Returns a new list on each call, so callers can change it without touching the
			// shared set.
			return SPhemexSupportedIntervals.ToList();
		}

		/// <summary>
		/// Gets whether plugin supports API Retrival of past Klines
		/// </summary>
		public bool IsHistoricalKlinesSupported()
		{
			return true;
		}

		/// <summary>
		/// Determines whether this exchange's charting data source uses aggregated trades.
		/// </summary>
		public bool UseAggTrades()
		{
			return false;
		}

		/// <summary>
		/// Returns before cleanup has finished; use DisposeAsync when the caller must wait for
		/// teardown.
		/// </summary>
		public void Dispose()
		{
			// Run the asynchronous cleanup in the background without blocking the caller.
			_ = Task.Run(this.DisposeCoreAsync);
		}

		public async ValueTask DisposeAsync()
		{
			await this.DisposeCoreAsync().ConfigureAwait(false);
		}

		private async Task DisposeCoreAsync()
		{
			// The flag is cleared before the subscription is disposed, so callbacks that race the
			// teardown are ignored.
			this.isActive = false;
			this.subscription?.Dispose();
			this.subscription = null;

			if (this.updateCts != null)
			{
				await this.updateCts.CancelAsync().ConfigureAwait(false);
				this.updateCts.Dispose();
				this.updateCts = null;
			}

			GC.SuppressFinalize(this);
		}
	}
}
