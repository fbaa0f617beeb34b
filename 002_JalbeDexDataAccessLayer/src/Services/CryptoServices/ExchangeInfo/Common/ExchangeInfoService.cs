/*
 * Keeps an in-memory catalogue of currency pairs from every per-exchange info service and answers
 * lookups, searches and watchlist queries against it. Per-exchange services are initialized with a
 * timeout, then ReloadCurrencyPairsAsync takes each one's Snapshot and rebuilds the combined
 * sorted lists, the per-exchange lists and two keyed dictionaries. Later reloads are driven by the
 * availability service's ExchangeReloadStarted event, and price or status changes arrive through
 * each service's SymbolUpdated event, which mutates the stored pair objects in place. The shared
 * collections are read and rebuilt under _lock.
 */
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Primitives.Enums;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeAvailability;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings.TigerXMap;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Base;
using System.Collections.Concurrent;
using System.Collections.Frozen;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;

public sealed class ExchangeInfoService : InitializableService
{
	private readonly ExchangeAvailabilityService _exchangeAvailabilityService;
	private readonly IReadOnlyList<IExchangeInfoService> _exchangeInfoServices;
	private readonly List<CurrencyPair> _allCurrencyPairs = [];
	private readonly List<CurrencyPair> _usdtCurrencyPairs = [];
	/// <summary>
	/// Keys hold the lower-cased exchange Symbol, so every lookup here lower-cases its symbol
	/// before building the key.
	/// </summary>
	private readonly ConcurrentDictionary<CommonExchangeType, ConcurrentDictionary<CurrencyPairKey, CurrencyPair>> _currencyPairsBySymbol = [];
	/// <summary>
	/// Keys hold DisplaySymbol exactly as the pair carries it; lookups only adjust it for
	/// HyperLiquid and Lighter.
	/// </summary>
	private readonly ConcurrentDictionary<CommonExchangeType, ConcurrentDictionary<CurrencyPairKey, CurrencyPair>> _currencyPairsByDisplaySymbol = [];
	private readonly ConcurrentDictionary<CommonExchangeType, List<CurrencyPair>> _allCurrencyPairsByExchange = [];
	private readonly ConcurrentDictionary<CommonExchangeType, List<CurrencyPair>> _usdtCurrencyPairsByExchange = [];
	/// <summary>
	/// One pair per exchange, found by FindAlternativeFeeAssetCurrencyPair at reload; an exchange
	/// with no match keeps whatever value it had before.
	/// </summary>
	private readonly ConcurrentDictionary<CommonExchangeType, CurrencyPair> _alternativeFeeAssetCurrencyPairs = [];
	private readonly ILogger _logger;
	/// <summary>
	/// Taken asynchronously by reload paths and synchronously by the public readers; each use
	/// releases it in a finally block.
	/// </summary>
	private readonly PFLock _lock = new (1, 1);
	/// <summary>
	/// Search results are paged: page 2 skips 100 matches and returns at most the next 50.
	/// </summary>
	private const int PageSize = 50;
	private readonly List<IExchangeInfoSavable> _exchangeInfoSavables;
	/// <summary>
	/// Compared case-insensitively; a Latin search whose alternate form lands in this set searches
	/// by prefix only.
	/// </summary>
	private static readonly FrozenSet<string> ExcludedSearchTerms = new[]
					{
						a.vk.겜걈(), a.vk.겜겭(), a.vk.겒것(), a.vk.겒갺(), a.vk.겜걻(), a.vk.겒겦(), a.vk.겒겢(), a.vk.겒갹(), a.vk.겒겸(), a.vk.겒검(), a.vk.겒걉(),
						a.vk.겒걟(), a.vk.겒겖(), a.vk.겒걻(), a.vk.겒걈()
					}.ToFrozenSet(StringComparer.OrdinalIgnoreCase);

	public ExchangeInfoService(
		AppConfiguration appConfiguration,
		ExchangeAvailabilityService exchangeAvailabilityService,
		IEnumerable<IExchangeInfoService> services,
		// ReSharper disable once SuggestBaseTypeForParameterInConstructor
		ILogger<ExchangeInfoService> logger)
	{
		_exchangeInfoSavables = appConfiguration.GetExchangeInfoSavable();
		_exchangeAvailabilityService = exchangeAvailabilityService;
		_exchangeInfoServices = services.ToList();
		_logger = logger;

		// Subscribing here means symbol updates can arrive before the first reload;
		// OnSymbolUpdated simply ignores symbols not yet stored.
		foreach (IExchangeInfoService exchangeInfoService in _exchangeInfoServices)
		{
			exchangeInfoService.SymbolUpdated += OnSymbolUpdated;
		}

		_exchangeAvailabilityService.ExchangeReloadStarted += OnExchangeReloadStartedAsync;
	}

	protected override async Task InitializeService(CancellationToken ct = default)
	{
		// Only services whose exchange has an available model are initialized, all in parallel;
		// InitializeWithTimeoutAsync never throws, so WhenAll always completes and the reload
		// below always runs.
		await Task.WhenAll(_exchangeInfoServices
			         .Where(b
				        =>
			         {
				         ExchangeAvailabilityModel? exchangeAvailabilityModel = _exchangeAvailabilityService.ExchangeAvailabilityModels.FirstOrDefault(c => c.IsAvailable && c.ExchangeType == b.ExchangeType);
				         return exchangeAvailabilityModel != null;
			         })
			         .Select(InitializeExchangeAsync));

		// Reloads every CommonExchangeType value, including exchanges that were not initialized;
		// values with no matching service are logged and skipped.
		await ReloadCurrencyPairsAsync(Enum.GetValues<CommonExchangeType>().ToList());
	}

	private async Task OnExchangeReloadStartedAsync(ExchangeAvailabilityModel exchangeAvailabilityModel)
	{
		IExchangeInfoService? exchangeInfoService = _exchangeInfoServices.FirstOrDefault(c => c.ExchangeType == exchangeAvailabilityModel.ExchangeType);

		if (exchangeInfoService == null)
		{
			_logger.LogInformation(a.vk.걅겭(), exchangeAvailabilityModel.ExchangeType);
			return;
		}

		// An available exchange is reinitialized; an unavailable one has its combined and
		// per-exchange lists cleared at once under the lock, so searches stop returning its pairs
		// before the reload below.
		if (exchangeAvailabilityModel.IsAvailable)
		{
			await InitializeWithTimeoutAsync(exchangeAvailabilityModel.ExchangeType, exchangeInfoService.Initialize);
		}
		else
		{
			PFLock.PFLockReleaser releaser = await _lock.LockAsync();

			try
			{
				RemoveExchange(exchangeAvailabilityModel.ExchangeType);
			}
			finally
			{
				releaser.Dispose();
			}

			exchangeAvailabilityModel.IsAvailable = false;
		}

		// Runs for both branches, rebuilding only this exchange from a fresh Snapshot.
		await ReloadCurrencyPairsAsync(new List<CommonExchangeType>(1) { exchangeAvailabilityModel.ExchangeType });
	}

	private async Task InitializeWithTimeoutAsync(CommonExchangeType exchangeType, Func<CancellationToken, Task> initialize)
	{
		const int timeoutSeconds = 60;
		TimeSpan timeout = TimeSpan.FromSeconds(timeoutSeconds);

		using CancellationTokenSource cancellationTokenSource = new (timeout);

		// Timeouts and failures are logged and swallowed, so one exchange failing does not stop
		// the others or the caller.
		try
		{
			_logger.LogInformation(a.vk.걅겮(), exchangeType);
			await initialize(cancellationTokenSource.Token);
			_logger.LogInformation(a.vk.걅겅(), exchangeType);
		}
		catch (OperationCanceledException)
		{
			_logger.LogWarning(a.vk.걅걍(), exchangeType, timeout.TotalSeconds);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, a.vk.걅걊(), exchangeType, ex.Message);
		}
	}

	private Task InitializeExchangeAsync(IExchangeInfoService exchangeInfoService)
	{
		return InitializeWithTimeoutAsync(exchangeInfoService.ExchangeType, exchangeInfoService.Initialize);
	}

	private void LoadCurrencyPairs()
	{
		// Saved pairs are resolved against what is currently loaded, so this must run after a
		// reload has filled the dictionaries.
		HashSet<CommonExchangeType> availableExchanges = _exchangeAvailabilityService.GetAvailableExchanges().ToHashSet();

		foreach (IExchangeInfoSavable file in _exchangeInfoSavables)
		{
			file.LoadCurrencyPairs(FromSaved, availableExchanges);
		}
	}

	private async Task ReloadCurrencyPairsAsync(List<CommonExchangeType> exchangeTypes)
	{
		PFLock.PFLockReleaser releaser = await _lock.LockAsync();

		try
		{
			foreach (CommonExchangeType exchangeType in exchangeTypes)
			{
				// Clearing first stops AddRange from duplicating this exchange's pairs in the
				// combined lists.
				RemoveExchange(exchangeType);

				IExchangeInfoService? exchangeInfoService = _exchangeInfoServices.FirstOrDefault(c => c.ExchangeType == exchangeType);

				if (exchangeInfoService == null)
				{
					_logger.LogInformation(a.vk.걅겭(), exchangeType);
					continue;
				}

				ExchangeInfoSnapshot exchangeInfo = exchangeInfoService.Snapshot();

				List<CurrencyPair> allCurrencyPairs = exchangeInfo.All;
				// The USDT subset is the pairs whose QuoteAsset matches the snapshot's
				// MainStableCoin under Str.Equals.
				List<CurrencyPair> usdtCurrencyPairs = exchangeInfo.All.Where(c => Str.Equals(c.QuoteAsset, exchangeInfo.MainStableCoin)).ToList();

				_allCurrencyPairs.AddRange(allCurrencyPairs);
				// Stores the snapshot's own list object, which GetAllCurrencyPairs later returns.
				_allCurrencyPairsByExchange[exchangeType] = allCurrencyPairs;

				_usdtCurrencyPairs.AddRange(usdtCurrencyPairs);
				_usdtCurrencyPairsByExchange[exchangeType] = usdtCurrencyPairs;

				// Both factories create an empty dictionary, so each reload replaces this
				// exchange's keyed entries and drops symbols the new snapshot lacks.
				ConcurrentDictionary<CurrencyPairKey, CurrencyPair> bySymbol = _currencyPairsBySymbol.AddOrUpdate(exchangeType, _ => new (), (_, _) => new ());
				ConcurrentDictionary<CurrencyPairKey, CurrencyPair> byDisplaySymbol = _currencyPairsByDisplaySymbol.AddOrUpdate(exchangeType, _ => new (), (_, _) => new ());

				foreach (CurrencyPair exchange in exchangeInfo.All)
				{
					// Transliteration is written onto the shared pair object and is what Cyrillic
					// searches match against.
					exchange.Transliteration = ExchangeUtils.MapFromEnglishToRussianKeyboard(exchange.DisplaySymbol);
					bySymbol[new CurrencyPairKey(exchange.Symbol.ToLowerInvariant(), exchange.ExchangeType, exchange.MarketType)] = exchange;
					byDisplaySymbol[new CurrencyPairKey(exchange.DisplaySymbol, exchange.ExchangeType, exchange.MarketType)] = exchange;
				}

				// Must follow the loop above because it reads the freshly filled symbol
				// dictionary.
				UpdateAlternativeFeeAssetCurrencyPair(exchangeInfo);
			}

			// Sorted once after all exchanges are merged, since AddRange appends in snapshot
			// order.
			_allCurrencyPairs.Sort(CompareCurrencyPairs);
			_usdtCurrencyPairs.Sort(CompareCurrencyPairs);
		}
		finally
		{
			releaser.Dispose();
		}
	}

	private void RemoveExchange(CommonExchangeType exchangeType)
	{
		_allCurrencyPairs.RemoveAll(e => e.ExchangeType == exchangeType);
		_usdtCurrencyPairs.RemoveAll(e => e.ExchangeType == exchangeType);
		_allCurrencyPairsByExchange.TryRemove(exchangeType, out _);
		_usdtCurrencyPairsByExchange.TryRemove(exchangeType, out _);
	}

	/// <summary>
	/// Orders pairs by four keys in turn. Because false sorts before true, a Symbol containing the
	/// a.vk.겜걈() term (negated to false) comes first. Then shorter symbols come first, so a
	/// 6-character symbol precedes a 7-character one. Then symbols are compared ordinally, and
	/// finally by ExchangeType.
	/// </summary>
	private static int CompareCurrencyPairs(CurrencyPair left, CurrencyPair right)
	{
		int quoteFirst = (!left.Symbol.Contains(a.vk.겜걈(), StringComparison.OrdinalIgnoreCase)).CompareTo(!right.Symbol.Contains(a.vk.겜걈(), StringComparison.OrdinalIgnoreCase));

		if (quoteFirst != 0)
		{
			return quoteFirst;
		}

		int byLength = left.Symbol.Length.CompareTo(right.Symbol.Length);

		if (byLength != 0)
		{
			return byLength;
		}

		int bySymbol = string.Compare(left.Symbol, right.Symbol, StringComparison.Ordinal);

		if (bySymbol != 0)
		{
			return bySymbol;
		}

		return left.ExchangeType.CompareTo(right.ExchangeType);
	}

	private void UpdateAlternativeFeeAssetCurrencyPair(ExchangeInfoSnapshot exchangeInfo)
	{
		// An empty snapshot leaves the exchange's existing fee-asset pair unchanged.
		if (exchangeInfo.All.Count > 0)
		{
			CurrencyPair? alternativeFeeAssetCurrencyPair = FindAlternativeFeeAssetCurrencyPair(exchangeInfo.ExchangeType, exchangeInfo.AlternativeFeeAsset);

			if (alternativeFeeAssetCurrencyPair != null)
			{
				_alternativeFeeAssetCurrencyPairs[exchangeInfo.ExchangeType] = alternativeFeeAssetCurrencyPair;
			}
		}
	}

	private CurrencyPair? FindAlternativeFeeAssetCurrencyPair(CommonExchangeType exchangeType, string alternativeFeeAsset)
	{
		// The key is the fee asset joined with the a.vk.겜걈() term and lower-cased to match the
		// symbol dictionary; the spot market is tried first, then futures.
		CurrencyPair? currencyPair = _currencyPairsBySymbol.GetValueOrDefault(exchangeType)?.GetValueOrDefault(new CurrencyPairKey((alternativeFeeAsset + a.vk.겜걈()).ToLowerInvariant(), exchangeType, MarketType.Spot));

		if (currencyPair == null)
		{
			ConcurrentDictionary<CurrencyPairKey, CurrencyPair>? dictionary = _currencyPairsBySymbol.GetValueOrDefault(exchangeType);

			if (dictionary == null)
			{
				return null;
			}

			currencyPair = dictionary.GetValueOrDefault(new CurrencyPairKey((alternativeFeeAsset + a.vk.겜걈()).ToLowerInvariant(), exchangeType, MarketType.Futures));
		}

		return currencyPair;
	}

	public CurrencyPair? GetAlternativeFeeAssetCurrencyPair(CommonExchangeType exchangeType)
	{
		PFLock.PFLockReleaser releaser = _lock.Lock();

		try
		{
			return _alternativeFeeAssetCurrencyPairs.GetValueOrDefault(exchangeType);
		}
		finally
		{
			releaser.Dispose();
		}
	}

	/// <summary>
	/// An empty exchangeType or marketType list applies no filter on that field. Matches are sorted
	/// with CompareCurrencyPairs before paging, so page numbers are stable across calls while the
	/// catalogue is unchanged.
	/// </summary>
	public List<CurrencyPair> GetSearchedCurrencyPairs(string currencyPairSearch, List<CommonExchangeType> exchangeType, List<MarketType> marketType, int page = 0)
	{
		PFLock.PFLockReleaser releaser = _lock.Lock();

		try
		{
			bool cyrillic = ExchangeUtils.ContainsCyrillicChar(currencyPairSearch);

			IEnumerable<CurrencyPair> query = _allCurrencyPairs.AsEnumerable();

			if (exchangeType.Count > 0)
			{
				query = query.Where(c => exchangeType.Contains(c.ExchangeType));
			}

			if (marketType.Count > 0)
			{
				query = query.Where(c => marketType.Contains(c.MarketType));
			}

			List<CurrencyPair> result;

			if (cyrillic)
			{
				// The Cyrillic path matches the untrimmed search text as a prefix of
				// Transliteration.
				result = query.Where(c => c.Transliteration.StartsWith(currencyPairSearch, StringComparison.OrdinalIgnoreCase)).ToList();
			}
			else
			{
				// An empty or all-space search trims to an empty string, and every DisplaySymbol
				// starts with that, so the first page of all filtered pairs is returned.
				string download = currencyPairSearch.Trim();
				bool latin = download.Length > 0 && Regex.IsMatch(download, a.vk.겒겄(), RegexOptions.CultureInvariant);

				string? cyrillicAlt = null;

				if (latin)
				{
					// The alternate form is dropped if it is shorter than 2 characters or
					// excluded, which leaves only the prefix match.
					cyrillicAlt = Regex.Replace(download, a.vk.겒겋(), a.vk.겏(), RegexOptions.CultureInvariant);

					if (cyrillicAlt.Length < 2 || ExcludedSearchTerms.Contains(cyrillicAlt))
					{
						cyrillicAlt = null;
					}
				}

				result = query.Where(c =>
				                     {
					                     string displaySymbol = c.DisplaySymbol;

					                     if (displaySymbol.StartsWith(download, StringComparison.OrdinalIgnoreCase))
					                     {
						                     return true;
					                     }

					                     // The alternate form may match anywhere in DisplaySymbol,
					                     // not only as a prefix.
					                     return cyrillicAlt != null && displaySymbol.Contains(cyrillicAlt, StringComparison.OrdinalIgnoreCase);
				                     }).ToList();
			}

			result.Sort(CompareCurrencyPairs);

			return result.Skip(page * PageSize).Take(PageSize).ToList();
		}
		finally
		{
			releaser.Dispose();
		}
	}

	public List<CurrencyPair> GetAllCurrencyPairs(CommonExchangeType exchangeType)
	{
		PFLock.PFLockReleaser releaser = _lock.Lock();

		try
		{
			// The indexer throws KeyNotFoundException for an exchange that has not been loaded or
			// was removed; the stored list is returned without copying.
			return _allCurrencyPairsByExchange[exchangeType];
		}
		finally
		{
			releaser.Dispose();
		}
	}

	public List<CurrencyPair> GetUsdtCurrencyPairs(CommonExchangeType exchangeType)
	{
		PFLock.PFLockReleaser releaser = _lock.Lock();

		try
		{
			return _usdtCurrencyPairsByExchange[exchangeType];
		}
		finally
		{
			releaser.Dispose();
		}
	}

	private void OnSymbolUpdated(SymbolUpdate symbolUpdate)
	{
		// Runs without _lock; an update for a symbol not in the dictionary is ignored.
		CurrencyPairKey currencyPairKey = new (symbolUpdate.Symbol.ToLowerInvariant(), symbolUpdate.ExchangeType, symbolUpdate.MarketType);

		if (_currencyPairsBySymbol.GetValueOrDefault(currencyPairKey.ExchangeType)?.GetValueOrDefault(currencyPairKey) is { } currencyPair)
		{
			symbolUpdate.UpdateAction.Invoke(currencyPair);
		}
	}

	public List<CurrencyPair> GetWatchlistCurrencyPairs(CommonExchangeType exchangeType, bool getSpot, bool getFutures, out bool isAvailable)
	{
		List<CurrencyPair> result = [];

		// An unavailable exchange yields an empty list with isAvailable set to false.
		isAvailable = _exchangeAvailabilityService.IsAvailable(exchangeType);

		if (!isAvailable)
		{
			return result;
		}

		List<CurrencyPair> usdtPairs = GetUsdtCurrencyPairs(exchangeType);

		// For HyperLiquid with spot requested, the whole USDT list is returned as stored, with no
		// futures pairing or IsTrading filter.
		if (exchangeType == CommonExchangeType.HyperLiquid && getSpot)
		{
			return usdtPairs;
		}

		// GetUsdtCurrencyPairs has already released the lock, so taking it again here is a
		// separate acquisition.
		PFLock.PFLockReleaser releaser = _lock.Lock();

		try
		{
			// A spot pair is included only when a trading futures pair with the same DisplaySymbol
			// exists; for each one, the spot pair is added before the futures pair.
			foreach (CurrencyPair currencyPair in usdtPairs.Where(c => c.MarketType == MarketType.Futures && c.IsTrading))
			{
				if (getSpot)
				{
					CurrencyPairKey currencyPairKey = new (currencyPair.DisplaySymbol, currencyPair.ExchangeType, MarketType.Spot);

					if (_currencyPairsByDisplaySymbol.GetValueOrDefault(exchangeType)?.TryGetValue(currencyPairKey, out CurrencyPair? spotPair) == true && spotPair.IsTrading)
					{
						result.Add(spotPair);
					}
				}

				if (getFutures && currencyPair.IsTrading)
				{
					result.Add(currencyPair);
				}
			}

			return result;
		}
		finally
		{
			releaser.Dispose();
		}
	}

	public CurrencyPair? GetCurrencyPairFromTigerXSymbol(string symbol)
	{
		// A symbol the mapper cannot turn into a key yields null.
		CurrencyPairKey? key = TigerXTradeMapper.GetCurrencyPairKeyFromTigerXSymbol(symbol);

		if (key != null)
		{
			return GetCurrencyPair(key.Value);
		}

		return null;
	}

	public CurrencyPair? GetCurrencyPair(string symbol, CommonExchangeType exchangeType, MarketType marketType)
	{
		PFLock.PFLockReleaser releaser = _lock.Lock();

		try
		{
			return _currencyPairsBySymbol.GetValueOrDefault(exchangeType)?.GetValueOrDefault(new CurrencyPairKey(symbol.ToLowerInvariant(), exchangeType, marketType));
		}
		finally
		{
			releaser.Dispose();
		}
	}

	/// <summary>
	/// CurrencyPairKey is a value type, as key.Value above shows, so lower-casing Symbol changes
	/// only this copy and not the caller's key.
	/// </summary>
	public CurrencyPair? GetCurrencyPair(CurrencyPairKey currencyPairKey)
	{
		PFLock.PFLockReleaser releaser = _lock.Lock();

		try
		{
			currencyPairKey.Symbol = currencyPairKey.Symbol.ToLowerInvariant();

			return _currencyPairsBySymbol.GetValueOrDefault(currencyPairKey.ExchangeType)?.GetValueOrDefault(currencyPairKey);
		}
		finally
		{
			releaser.Dispose();
		}
	}

	public CurrencyPair? GetCurrencyPairByDisplaySymbol(string displaySymbol, CommonExchangeType exchangeType, MarketType marketType)
	{
		PFLock.PFLockReleaser releaser = _lock.Lock();

		try
		{
			// HyperLiquid and Lighter display symbols are rewritten by their extension methods
			// before the lookup.
			if (exchangeType == CommonExchangeType.HyperLiquid)
			{
				displaySymbol = displaySymbol.GetHyperLiquidSymbol();
			}
			else if (exchangeType == CommonExchangeType.Lighter)
			{
				displaySymbol = displaySymbol.GetLighterSymbol();
			}

			return _currencyPairsByDisplaySymbol.GetValueOrDefault(exchangeType)?.GetValueOrDefault(new CurrencyPairKey(displaySymbol, exchangeType, marketType));
		}
		finally
		{
			releaser.Dispose();
		}
	}

	/// <summary>
	/// Looks up the pair's linking symbol on every exchange, including the pair's own. An exchange
	/// listing both markets contributes its spot pair flagged true. An exchange listing only one
	/// market contributes that pair flagged false. An exchange listing neither is omitted.
	/// </summary>
	public List<(CurrencyPair, bool)> GetAllExchangesByCurrencyPair(CurrencyPair currencyPair)
	{
		PFLock.PFLockReleaser releaser = _lock.Lock();

		try
		{
			List<(CurrencyPair, bool)> result = new ();

			foreach (CommonExchangeType commonExchangeType in Enum.GetValues<CommonExchangeType>())
			{
				// The symbol is recomputed each iteration so the HyperLiquid or Lighter rewrite
				// does not carry over to the next exchange.
				string symbol = currencyPair.GetLinkingSymbol();

				if (commonExchangeType == CommonExchangeType.HyperLiquid)
				{
					symbol = symbol.GetHyperLiquidSymbol();
				}
				else if (commonExchangeType == CommonExchangeType.Lighter)
				{
					symbol = symbol.GetLighterSymbol();
				}

				CurrencyPair? spot = FindCurrencyPair(symbol, commonExchangeType, MarketType.Spot);
				CurrencyPair? futures = FindCurrencyPair(symbol, commonExchangeType, MarketType.Futures);

				if (spot != null && futures != null)
				{
					result.Add((spot, true));
				}
				else if (spot != null)
				{
					result.Add((spot, false));
				}
				else if (futures != null)
				{
					result.Add((futures, false));
				}
			}

			return result;
		}
		finally
		{
			releaser.Dispose();
		}
	}

	/// <summary>
	/// Tries the symbol and its numeric-prefix variants first, then each quote-asset fallback with
	/// its own variants; the first hit wins.
	/// </summary>
	private CurrencyPair? FindCurrencyPair(string symbol, CommonExchangeType exchangeType, MarketType marketType)
	{
		ConcurrentDictionary<CurrencyPairKey, CurrencyPair>? dictionary = _currencyPairsByDisplaySymbol.GetValueOrDefault(exchangeType);

		if (dictionary == null)
		{
			return null;
		}

		CurrencyPair? direct = FindCurrencyPairVariant(dictionary, symbol, exchangeType, marketType);

		if (direct != null)
		{
			return direct;
		}

		foreach (string quoteAssetAlt in ExchangeUtils.EnumerateQuoteAssetFallbacks(symbol))
		{
			CurrencyPair? alt = FindCurrencyPairVariant(dictionary, quoteAssetAlt, exchangeType, marketType);

			if (alt != null)
			{
				return alt;
			}
		}

		return null;
	}

	private static CurrencyPair? FindCurrencyPairVariant(ConcurrentDictionary<CurrencyPairKey, CurrencyPair> dictionary, string symbol, CommonExchangeType exchangeType, MarketType marketType)
	{
		CurrencyPair? direct = dictionary.GetValueOrDefault(new CurrencyPairKey(symbol, exchangeType, marketType));

		if (direct != null)
		{
			return direct;
		}

		foreach (string prefixed in ExchangeUtils.EnumerateNumericPrefixVariants(symbol))
		{
			CurrencyPair? found = dictionary.GetValueOrDefault(new CurrencyPairKey(prefixed, exchangeType, marketType));

			if (found != null)
			{
				return found;
			}
		}

		return null;
	}

	/// <summary>
	/// Saved keys are looked up as given, so they match only when their Symbol is already
	/// lower-case, as stored at reload; keys with no match are left out.
	/// </summary>
	public IList<CurrencyPair> FromSaved(IList<CurrencyPairKey> savedCurrencyPairs)
	{
		PFLock.PFLockReleaser releaser = _lock.Lock();

		try
		{
			List<CurrencyPair> result = new ();

			foreach (CurrencyPairKey savedCurrencyPair in savedCurrencyPairs)
			{
				CurrencyPair? currencyPair = _currencyPairsBySymbol.GetValueOrDefault(savedCurrencyPair.ExchangeType)?.GetValueOrDefault(savedCurrencyPair);

				if (currencyPair is not null)
				{
					result.Add(currencyPair);
				}
			}

			return result;
		}
		finally
		{
			releaser.Dispose();
		}
	}

	public IList<CurrencyPair> FromSaved(IList<CurrencyPairKey> savedCurrencyPairs, out List<CurrencyPairKey> unavailableCurrencyPairs)
	{
		PFLock.PFLockReleaser releaser = _lock.Lock();

		try
		{
			List<CurrencyPair> result = new ();
			unavailableCurrencyPairs = [];

			foreach (CurrencyPairKey savedCurrencyPair in savedCurrencyPairs)
			{
				CurrencyPair? currencyPair = _currencyPairsBySymbol.GetValueOrDefault(savedCurrencyPair.ExchangeType)?.GetValueOrDefault(savedCurrencyPair);

				// A missing pair is reported as unavailable only when its exchange is unavailable;
				// missing pairs on available exchanges are dropped without being reported.
				if (currencyPair is null)
				{
					if (!_exchangeAvailabilityService.IsAvailable(savedCurrencyPair.ExchangeType))
					{
						unavailableCurrencyPairs.Add(savedCurrencyPair);
					}
				}
				else
				{
					result.Add(currencyPair);
				}
			}

			return result;
		}
		finally
		{
			releaser.Dispose();
		}
	}

	public async Task LoadCurrencyPairsAsync()
	{
		// Moves the synchronous, lock-taking load onto the thread pool.
		await Task.Run(LoadCurrencyPairs);
	}
}
