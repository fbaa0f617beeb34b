#nullable enable

using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.SubServices
{
	/// <summary>
	/// Chart subservice for Lighter. History comes from the candlestick REST endpoint; Lighter streams no candles,
	/// so the live candle is built from the market's trade stream.
	/// </summary>
	public sealed class LighterChartSubService : IExchangeChartSubService, IDisposable
	{
		private static readonly HashSet<string> SLighterSupportedIntervals = new(StringComparer.Ordinal)
		{
			"1m",
			"5m",
			"15m",
			"30m",
			"1h",
			"4h",
			"12h",
			"1d",
			"1w"
		};

		private readonly LighterMarketDataClient client;
		private readonly AggTradeClient aggTradeClient;
		private readonly ILogger<IExchangeChartSubService> logger;
		private readonly object candleLock = new();

		private CurrencyPair? currencyPair;
		private string interval = "5m";
		private IDisposable? subscription;
		private bool isActive = true;

		private DateTime candleStart;
		private decimal open, high, low, close, volume, quoteVolume;

		public LighterChartSubService(LighterMarketDataClient client, AggTradeClient aggTradeClient, ILogger<IExchangeChartSubService> logger)
		{
			this.client = client;
			this.aggTradeClient = aggTradeClient;
			this.logger = logger;
		}

		public void Initialize(CurrencyPair currencyPair, string interval)
		{
			this.currencyPair = currencyPair;
			// An interval not in the supported set falls back to "5m". The comparer is ordinal, so
			// "1H" is rejected.
			this.interval = this.GetSupportedIntervals().Contains(interval) ? interval : "5m";
		}

		public void BeginUpdating(Action<VolumedOHLC> onUpdate)
		{
			// The symbol must parse as an integer market id. Otherwise nothing is subscribed and
			// onUpdate is never called.
			if (this.currencyPair == null || !int.TryParse(this.currencyPair.Symbol, out var marketId)) return;

			// The old stream is disposed first so two streams never feed the same candle fields.
			this.subscription?.Dispose();
			// Reset to default so the first trade of the new stream always counts as a later
			// bucket and opens a fresh candle.
			lock (this.candleLock) this.candleStart = default;

			var currencyPair = this.currencyPair;
			TimeSpan intervalTimeSpan = ChartServiceUtilities.ConvertToTimeSpan(this.interval);

			this.subscription = this.client.SubscribeTrades(marketId, trade =>
			{
				// Dispose clears this flag, so trades that arrive while the stream shuts down are
				// ignored.
				if (!this.isActive) return;
				var time = DateTimeOffset.FromUnixTimeMilliseconds(trade.EventTime).UtcDateTime;
				// Floors the trade time to its bucket start, e.g. 12:07:30 with a 5m interval
				// gives 12:05:00.
				var start = new DateTime(time.Ticks - time.Ticks % intervalTimeSpan.Ticks, DateTimeKind.Utc);
				var quantity = trade.Quantity.GetQuantityWithMultiplier(currencyPair);
				Kline kline;
				lock (this.candleLock)
				{
					// A trade of a later bucket opens a new candle; a late trade of an earlier bucket is dropped.
					if (start > this.candleStart)
					{
						this.candleStart = start;
						// Close is left as is here because the shared path below always overwrites
						// it.
						this.open = this.high = this.low = trade.Price;
						this.volume = this.quoteVolume = 0;
					}
					else if (start < this.candleStart)
					{
						return;
					}
					this.high = Math.Max(this.high, trade.Price);
					this.low = Math.Min(this.low, trade.Price);
					this.close = trade.Price;
					this.volume += quantity;
					this.quoteVolume += quantity * trade.Price;
					// The snapshot is taken inside the lock so its fields agree. The callback runs
					// after the lock is released, so a slow handler does not hold up other trades.
					kline = new Kline(this.open, this.high, this.low, this.close, this.candleStart, intervalTimeSpan, this.volume, this.quoteVolume);
				}
				onUpdate(new VolumedOHLC(kline));
			});
		}

		public async Task<List<VolumedOHLC>> GetVolumedOhlcAsync(DateTimeOffset utcEndTime, int? klinesLimit = null, CancellationToken cancellationToken = default)
		{
			var klines = await this.GetKlinesAsync(utcEndTime, klinesLimit, cancellationToken).ConfigureAwait(false);
			return klines.Select(k => new VolumedOHLC(k)).ToList();
		}

		public async Task<List<Kline>> GetKlinesAsync(DateTimeOffset utcEndTime, int? klinesLimit = null, CancellationToken cancellationToken = default)
		{
			if (this.currencyPair == null || !int.TryParse(this.currencyPair.Symbol, out var marketId)) return new List<Kline>();

			var currencyPair = this.currencyPair;
			// Defaults to 500 and is kept within 1..1000, e.g. 0 becomes 1 and 5000 becomes 1000.
			var limit = Math.Clamp(klinesLimit ?? 500, 1, 1000);

			IReadOnlyList<LighterCandle> candles;
			try
			{
				candles = await this.client.GetCandlesAsync(marketId, this.interval, limit, utcEndTime, cancellationToken).ConfigureAwait(false);
			}
			catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
			{
				// Only cancellation asked for by the caller returns quietly. Any other
				// OperationCanceledException is logged by the handler below.
				return new List<Kline>();
			}
			catch (Exception ex)
			{
				this.logger.LogDebug(ex, "Failed to get klines for symbol {Symbol}.", currencyPair.Symbol);
				return new List<Kline>();
			}

			TimeSpan intervalTimeSpan = ChartServiceUtilities.ConvertToTimeSpan(this.interval);
			// Sorted by start time whatever order the server returns. Quote volume is approximated
			// as volume times the close price.
			return candles.Select(c =>
			{
				var timestamp = DateTimeOffset.FromUnixTimeMilliseconds(c.TimestampUnix).UtcDateTime;
				var quantity = c.Volume.GetQuantityWithMultiplier(currencyPair);
				return new Kline(c.Open, c.High, c.Low, c.Close, timestamp, intervalTimeSpan, quantity, quantity * c.Close);
			}).OrderBy(k => k.DateTime)
			  .ToList();
		}

		public List<string> GetSupportedIntervals()
		{
			return SLighterSupportedIntervals.ToList();
		}

		public bool IsHistoricalKlinesSupported()
		{
			return true;
		}

		public bool UseAggTrades()
		{
			return this.aggTradeClient.IsExchangeSupported(CommonExchangeType.Lighter);
		}

		public void Dispose()
		{
			this.isActive = false;
			this.subscription?.Dispose();
			this.subscription = null;
		}

		public ValueTask DisposeAsync()
		{
			this.Dispose();
			return ValueTask.CompletedTask;
		}
	}
}
