using CryptoExchange.Net.Objects;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using TimeSpan = System.TimeSpan;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Base;

/// <summary>
/// Shared base for per-exchange symbol catalog services. Subclasses describe a single exchange
/// via <see cref="ExchangeInfoInitializationTasks{TSpotResult, TFuturesResult}"/> (spot first,
/// futures afterwards), a per-stream mapper, and the exchange publication settings. The base
/// performs the staged fetch + merge and publishes deltas via <c>SymbolUpdated</c>.
/// </summary>
public abstract class ExchangeInfoSubServiceBase<TSpotResult, TFuturesResult> : InitializableService, IExchangeInfoService
	where TSpotResult : class
	where TFuturesResult : class
{
	protected readonly ExchangeAvailabilityService Availability;
	protected readonly ILogger Logger;
	protected readonly List<CurrencyPair> All = new();
	public abstract CommonExchangeType ExchangeType { get; }
	public abstract string AlternativeFeeAsset { get; }
	public abstract string MainStableCoin { get; }

	public event Action<SymbolUpdate>? SymbolUpdated;

	protected ExchangeInfoSubServiceBase(ExchangeAvailabilityService availability, ILogger logger)
	{
		Availability = availability;
		Logger = logger;
	}

	protected override async Task InitializeService(CancellationToken ct = default)
	{
		Logger.LogInformation("[{ExchangeType}] Starting fetching symbol lists...", ExchangeType);
		TimeSpan fetchTimeOut = TimeSpan.FromSeconds(60);

		try
		{
			// Spot first, then futures. The order of pairs after merge matches the order of these tasks.
			var (spot, futures, supplemental) = BuildInitializationTasks(ct);

			var allTasksList = new List<Task<WebCallResult<TFuturesResult>>>(futures);
			// Slot 0 holds spot, slots 1..N the futures tasks, and the last slot the supplemental
			// task; with 3 futures tasks the array has 5 entries.
			Task[] initTasks = new Task[2 + allTasksList.Count];
			initTasks[0] = spot;
			int futuresIndex = 1;
			foreach (var future in allTasksList)
			{
				initTasks[futuresIndex] = future;
				futuresIndex++;
			}
			// A missing supplemental task becomes an already-completed task so Task.WhenAll never
			// receives a null element.
			initTasks[1 + allTasksList.Count] = supplemental ?? Task.CompletedTask;

			Task initTask = Task.WhenAll(initTasks);
			// Cancelling ct ends the delay early, so a cancelled startup takes the timeout branch
			// and marks the exchange unavailable.
			Task initDelayTask = Task.Delay(fetchTimeOut, ct);
			Logger.LogInformation("[{ExchangeType}] Awaiting whole process...", ExchangeType);

			// On timeout the fetch tasks are not cancelled or awaited; they keep running in the
			// background and their results are ignored.
			if (await Task.WhenAny(initTask, initDelayTask) == initDelayTask)
			{
				Logger.LogWarning("[{ExchangeType}] Initialization timed out, exchange considered unavailable", ExchangeType);
				Availability.NotifyExchangeUnavailable(ExchangeType);
				return;
			}

			Logger.LogInformation("[{ExchangeType}] Symbol-lists fetch completed", ExchangeType);

			// Reading Result is non-blocking here because WhenAll has completed. A faulted task
			// throws instead and lands in the catch below.
			if (!spot.Result.Success || allTasksList.Any(task => !task.Result.Success))
			{
				Logger.LogWarning(
					"[{ExchangeType}] No symbol was fetched (spot success = {SpotSuccess}, futures success = [{AllSuccess}])",
					ExchangeType,
					spot.Result.Success,
					allTasksList.All(task => task.Result.Success));

				if (spot.Result.Error != null)
				{
					Logger.LogError("[{ExchangeType}] Spot symbol fetch error: {Error}", ExchangeType, spot.Result.Error);
				}

				if (allTasksList.Any(task => task.Result.Error != null))
				{
					// Only the first futures error is logged even when several streams failed.
					Logger.LogError("[{ExchangeType}] Futures symbol fetch error: {Error}", ExchangeType, allTasksList.First(task => task.Result.Error != null).Result.Error);
				}

				Availability.NotifyExchangeUnavailable(ExchangeType);
				return;
			}

			Logger.LogInformation("[{ExchangeType}] Starting symbol mapping...", ExchangeType);
			List<CurrencyPair> spotPairs = MapSpot(spot.Result.Data);
			Logger.LogInformation("[{ExchangeType}] Spot pairs mapped, processing remaining streams...", ExchangeType);

			List<CurrencyPair> futurePairs = MapFutures(allTasksList.Select(task => task.Result.Data).ToList());
			Logger.LogInformation("[{ExchangeType}] Future pairs mapped, creating all pairs...", ExchangeType);

			// The list is replaced only after every stream succeeded and mapped, so a failed or
			// timed-out run leaves the previous pairs in place.
			All.Clear();
			// Spot pairs always precede futures pairs in the merged list.
			All.AddRange([.. spotPairs, .. futurePairs]);

			Logger.LogInformation("[{ExchangeType}] Symbols list fetched successfully (total {Count} pairs)", ExchangeType, All.Count);
			Availability.NotifyExchangeAvailable(ExchangeType);
			Logger.LogInformation("[{ExchangeType}] Finished fetching symbol pairs ({Count} symbols)", ExchangeType, All.Count);
		}
		catch (Exception e)
		{
			// Any exception, including from the mappers, is swallowed here and reported only as
			// unavailability, so initialization itself does not fail.
			Logger.LogError(e, "[{ExchangeType}] Error fetching symbol list", ExchangeType);
			Availability.NotifyExchangeUnavailable(ExchangeType);
		}
	}

	/// <summary>
	/// Builds the spot fetch task, the futures fetch tasks, and (optionally) a supplemental
	/// task that runs in parallel with both streams (e.g. Binance margin). The base awaits all
	/// of them together with a single overall timeout.
	/// </summary>
	protected abstract ExchangeInfoInitializationTasks<TSpotResult, TFuturesResult> BuildInitializationTasks(CancellationToken ct);

	/// <summary>Maps the typed spot response into currency pairs.</summary>
	protected abstract List<CurrencyPair> MapSpot(TSpotResult data);

	/// <summary>
	/// Maps the futures stream results into currency pairs. Receives every fetch result in the
	/// order of the futures tasks; the subclass decides how to concatenate them.
	/// </summary>
	protected abstract List<CurrencyPair> MapFutures(List<TFuturesResult> data);

	/// <summary>
	/// Returns the current snapshot, copying the internal list so callers cannot mutate it.
	/// </summary>
	public ExchangeInfoSnapshot Snapshot() => new(
		ExchangeType,
		AlternativeFeeAsset,
		MainStableCoin,
		All.ToList());

	/// <summary>
	/// Handlers run synchronously on the caller's thread; an exception from a handler propagates to
	/// the publisher.
	/// </summary>
	protected void Publish(SymbolUpdate update) => SymbolUpdated?.Invoke(update);
}
