/*
 * Backs a searchable, paged list of currency pairs that can be narrowed by market-type and
 * exchange filter tags. The filter commands move tags between AvailableFilters and AppliedFilters.
 * UpdateFilters then rebuilds the market and exchange lists handed to ExchangeInfoService and
 * reloads from page zero; a change to the search text does the same after a 100 ms one-shot timer.
 * LoadNextPageAsync fetches one page under a semaphore and applies it on the UI dispatcher. A
 * second semaphore is shared by the exchange-reload handler, which clears the list, and
 * TrySwapMarketType. Pair lookups fall back through quote-asset and numeric-prefix variants of a
 * symbol, and GetState/LoadState save and restore the search text and explicit filter tags.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Timers;
using CommunityToolkit.Mvvm.Input;
using JalbeDex.ApplicationCore.Primitives.Enums.Application;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeAvailability;
using JalbeDex.ApplicationCore.Primitives.Models.SessionState;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.Presentation.ViewModels.Base;

public class SymbolSearchHelper : NotifyPropertyChangedBase, IDisposable
{
    private bool _isFiltersVisible;
    private bool _isSymbolSearchOpened;
    /// <summary>
    /// Tags found in neither this map nor ExchangeTypesMap, such as the two "All" placeholders, are
    /// skipped when UpdateFilters builds the filter lists.
    /// </summary>
    private static readonly Dictionary<PairSearchFilterTag, MarketType> MarketTypesMap = new()
    {
        { PairSearchFilterTag.Spot, MarketType.Spot },
        { PairSearchFilterTag.Futures, MarketType.Futures }
    };

    /// <summary>
    /// Also searched in reverse, value to key, by SetLockedExchanges to find the tag for each
    /// locked exchange.
    /// </summary>
    private static readonly Dictionary<PairSearchFilterTag, CommonExchangeType> ExchangeTypesMap = new()
    {
        { PairSearchFilterTag.Binance, CommonExchangeType.Binance },
        { PairSearchFilterTag.Bybit, CommonExchangeType.Bybit },
        { PairSearchFilterTag.Okx, CommonExchangeType.OKX },
        { PairSearchFilterTag.Kucoin, CommonExchangeType.Kucoin },
        { PairSearchFilterTag.Gate, CommonExchangeType.Gate },
        { PairSearchFilterTag.Bitget, CommonExchangeType.Bitget },
        { PairSearchFilterTag.Mexc, CommonExchangeType.Mexc },
        { PairSearchFilterTag.Htx, CommonExchangeType.HTX },
        { PairSearchFilterTag.Hyperliquid, CommonExchangeType.HyperLiquid },
        { PairSearchFilterTag.Upbit, CommonExchangeType.Upbit },
        { PairSearchFilterTag.Bingx, CommonExchangeType.BingX },
        { PairSearchFilterTag.Bitmart, CommonExchangeType.Bitmart },
        { PairSearchFilterTag.Blofin, CommonExchangeType.Blofin },
        { PairSearchFilterTag.CryptoCom, CommonExchangeType.CryptoCom },
        { PairSearchFilterTag.Coinbase, CommonExchangeType.Coinbase },
        { PairSearchFilterTag.Kraken, CommonExchangeType.Kraken },
        { PairSearchFilterTag.Aster, CommonExchangeType.Aster },
    };

    private readonly ExchangeInfoService _exchangeInfoService;
    private readonly ExchangeAvailabilityService _exchangeAvailabilityService;
    private readonly Func<ExchangeAvailabilityModel, Task> _onExchangeReloadFinished;
    private string _currencyPairSearch;
    private bool _isCurrencyPairLoading;

    public event EventHandler<EventArgs>? SearchRestored;

    public bool IsFiltersVisible
    {
        get => _isFiltersVisible;
        set => SetProperty(ref _isFiltersVisible, value);
    }

    public bool IsSymbolSearchOpened
    {
        get => _isSymbolSearchOpened;
        set => SetProperty(ref _isSymbolSearchOpened, value);
    }

    public IAsyncRelayCommand LoadNextPageCommand { get; }

    // Nullable to allow nulling out references on Dispose
    public System.Windows.Input.ICommand? CurrencyPairClickedCommand { get; set; }
    public IRelayCommand? RemoveCurrencyPairCommand { get; set; }
    public System.Windows.Input.ICommand? OpenSetForPairCommand { get; set; }
    public System.Windows.Input.ICommand RemoveFilterCommand { get; }
    public System.Windows.Input.ICommand ApplyFilterCommand { get; }

    /// <summary>
    /// These two lists are rebuilt from AppliedFilters on every UpdateFilters call and passed to
    /// GetSearchedCurrencyPairs; they are empty when only the placeholder tags are applied.
    /// </summary>
    private readonly List<MarketType> _marketTypeFilter = [];
    private readonly List<CommonExchangeType> _exchangeTypeFilter = [];
    /// <summary>
    /// Null means no lock; when set, it decides the initial applied exchange tags and blocks
    /// removing the last locked exchange tag.
    /// </summary>
    private HashSet<CommonExchangeType>? _lockedExchanges;

    public EnhancedObservableCollection<PairSearchFilterTag> AppliedFilters { get; } = [];
    public EnhancedObservableCollection<PairSearchFilterTag> AvailableFilters { get; } = [];

    private readonly System.Timers.Timer _typingTimer;
    /// <summary>
    /// Serializes LoadNextPageAsync, which is started from the command, the typing timer's thread
    /// and UpdateFilters without awaiting.
    /// </summary>
    private readonly SemaphoreSlim _loadingPageSemaphore = new(1);
    private int _currentPage = 0;
    /// <summary>
    /// Shared by the exchange-reload handler and TrySwapMarketType so a market swap never looks up
    /// pairs while the list is being cleared.
    /// </summary>
    private SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1);

    public SymbolSearchHelper(ExchangeAvailabilityService exchangeAvailabilityService, ExchangeInfoService exchangeInfoService)
    {
        _exchangeAvailabilityService = exchangeAvailabilityService;
        _exchangeInfoService = exchangeInfoService;

        LoadNextPageCommand = new AsyncRelayCommand(() => LoadNextPageAsync(false));

        CurrencyPairs = [];
        _currencyPairSearch = string.Empty;

        // Starts with every tag except the two placeholders; the UpdateFilters call below then
        // puts both placeholders into AppliedFilters because no real filter is applied yet.
        AvailableFilters.InitializeRange(
            ((PairSearchFilterTag[])Enum.GetValues(typeof(PairSearchFilterTag))).Where(tag =>
                tag != PairSearchFilterTag.AllExchanges && tag != PairSearchFilterTag.AllMarketTypes));

        RemoveFilterCommand = new RelayCommand<PairSearchFilterTag>((tag) =>
        {
            // Prevent removing filters when they are locked
            if (_lockedExchanges != null && ExchangeTypesMap.TryGetValue(tag, out var exchangeType))
            {
                // Example: locked to Binance with AppliedFilters [Binance, Spot], requiredCount is
                // 1 + 0 + 1 + 0 = 2, which equals Count, so removing Binance is ignored; with
                // [Binance, Bybit, Spot] the count is 3 and the removal goes ahead.
                if (_lockedExchanges.Contains(exchangeType))
                {
                    // Count the market filters plus the one exchange filter that must remain
                    int requiredCount = 1; // at least one must remain
                    requiredCount += AppliedFilters.Contains(PairSearchFilterTag.Futures) ? 1 : 0;
                    requiredCount += AppliedFilters.Contains(PairSearchFilterTag.Spot) ? 1 : 0;
                    requiredCount += AppliedFilters.Contains(PairSearchFilterTag.AllMarketTypes) ? 1 : 0;

                    if (AppliedFilters.Count == requiredCount)
                        return; // cannot remove
                }
            }

            // The tag goes back into AvailableFilters at its sorted position, and UpdateFilters
            // then re-adds a placeholder if this was the last tag of its kind.
            AppliedFilters.Remove(tag);
            AddEnumToCollectionSorted(tag, AvailableFilters);
            UpdateFilters();
        });

        ApplyFilterCommand = new RelayCommand<PairSearchFilterTag>((tag) =>
        {
            // Applying a tag has no lock check; the lock only constrains removal.
            AvailableFilters.Remove(tag);
            AddEnumToCollectionSorted(tag, AppliedFilters);
            UpdateFilters();
        });

        // Debounce: the setter of CurrencyPairSearch restarts this one-shot timer on each change,
        // so only a pause of 100 ms triggers the reset load. Elapsed fires on a thread-pool
        // thread, which is why LoadNextPageAsync marshals to the dispatcher.
        _typingTimer = new System.Timers.Timer(100);
        _typingTimer.AutoReset = false;
        _typingTimer.Elapsed += (object? _, ElapsedEventArgs _) =>
            LoadNextPageAsync(true);

        UpdateFilters();

        // Keep strong reference to the handler so we can unsubscribe in Dispose
        _onExchangeReloadFinished = async (eam) =>
        {
            // Waits on the same semaphore as TrySwapMarketType, so a running swap finishes its
            // lookups before the list is cleared.
            await _semaphoreSlim.WaitAsync();
            try
            {
                if (CurrencyPairs is not null)
                {
                    CurrencyPairs.Clear();
                }
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        };
        exchangeAvailabilityService.ExchangeReloadFinished += _onExchangeReloadFinished;
    }

    public void Dispose()
    {
        // Unsubscribe event handler
        _exchangeAvailabilityService.ExchangeReloadFinished -= _onExchangeReloadFinished;

        // Stop and dispose timer
        try
        {
            // Stopping first keeps a pending debounce from starting a load after disposal; any
            // exception from stopping or disposing is swallowed.
            _typingTimer.Stop();
            _typingTimer.Dispose();
        }
        catch { }

        // Null out command references to break possible reference cycles
        RemoveCurrencyPairCommand = null;
        CurrencyPairClickedCommand = null;
        OpenSetForPairCommand = null;
    }

    /// <summary>
    /// Keeps AllMarketTypes applied exactly when no Spot or Futures tag is applied, and
    /// AllExchanges exactly when no exchange tag is applied. Example: from [AllExchanges,
    /// AllMarketTypes], applying Spot leads to AllMarketTypes being removed, _marketTypeFilter
    /// becoming [Spot], and _exchangeTypeFilter staying empty.
    /// </summary>
    private void UpdateFilters()
    {
        // Determine which of the current applied filters are market types or exchange types
        var marketTypes = MarketTypesMap.Keys.ToList();
        var exchangeTypes = ExchangeTypesMap.Keys.ToList();

        bool hasMarketTypeFilter = AppliedFilters.Any(filter => marketTypes.Contains(filter));
        bool hasExchangeTypeFilter = AppliedFilters.Any(filter => exchangeTypes.Contains(filter));

        // Ensure the "AllMarkets"/"AllExchanges" flags remain accurate regardless of lock state
        if (hasMarketTypeFilter)
        {
            if (AppliedFilters.Contains(PairSearchFilterTag.AllMarketTypes))
            {
                AppliedFilters.Remove(PairSearchFilterTag.AllMarketTypes);
            }
        }
        else if (!AppliedFilters.Contains(PairSearchFilterTag.AllMarketTypes))
        {
            AddEnumToCollectionSorted(PairSearchFilterTag.AllMarketTypes, AppliedFilters);
        }

        if (hasExchangeTypeFilter)
        {
            if (AppliedFilters.Contains(PairSearchFilterTag.AllExchanges))
            {
                AppliedFilters.Remove(PairSearchFilterTag.AllExchanges);
            }
        }
        else if (!AppliedFilters.Contains(PairSearchFilterTag.AllExchanges))
        {
            AddEnumToCollectionSorted(PairSearchFilterTag.AllExchanges, AppliedFilters);
        }

        // Rebuild the lists of market types and exchange types from the applied filters
        _exchangeTypeFilter.Clear();
        _marketTypeFilter.Clear();

        foreach (var tag in AppliedFilters)
        {
            if (MarketTypesMap.TryGetValue(tag, out var marketType))
            {
                _marketTypeFilter.Add(marketType);
            }
            else if (ExchangeTypesMap.TryGetValue(tag, out var exchangeType))
            {
                _exchangeTypeFilter.Add(exchangeType);
            }
        }

        // The returned task is not awaited, so callers return before the page arrives.
        LoadNextPageAsync(true);
    }

    /// <summary>
    /// Assumes the collection is already in enum order. Example: with [A, C] where A &lt; B &lt; C,
    /// TakeWhile yields only A, so B is inserted at index 1, giving [A, B, C].
    /// </summary>
    private static void AddEnumToCollectionSorted(PairSearchFilterTag tag, Collection<PairSearchFilterTag> collection)
    {
        // Avoid duplicates
        if (collection.Contains(tag))
            return;

        // Find the index where new element should be inserted to keep order.
        int insertIndex = collection.TakeWhile(existingTag => existingTag < tag).Count();

        collection.Insert(insertIndex, tag);
    }

    public EnhancedObservableCollection<CurrencyPair> CurrencyPairs { get; }

    public string CurrencyPairSearch
    {
        get => GetProperty<string>(ref _currencyPairSearch)!;
        set
        {
            // The callback restarts the debounce timer instead of loading directly, so rapid
            // typing produces one search.
            SetProperty(ref _currencyPairSearch, value, () =>
            {
                _typingTimer.Stop();
                _typingTimer.Start();
            });
        }
    }

    public bool IsCurrencyPairsLoading
    {
        get => GetProperty<bool>(ref _isCurrencyPairLoading);
        set => SetProperty(ref _isCurrencyPairLoading, value);
    }

    /// <summary>
    /// Passing the same set as the current lock returns early and keeps the user's filters; any
    /// other change clears both collections, so previously applied filters are dropped. While
    /// locked, only market-type tags are offered, so no other exchange can be applied.
    /// </summary>
    public void SetLockedExchanges(IEnumerable<CommonExchangeType>? exchanges)
    {
        var newSet = exchanges is null ? null : new HashSet<CommonExchangeType>(exchanges);

        if (HashSetEquals(_lockedExchanges, newSet))
            return;

        _lockedExchanges = newSet;

        AvailableFilters.Clear();
        AppliedFilters.Clear();

        if (_lockedExchanges != null && _lockedExchanges.Count > 0)
        {
            foreach (var ex in _lockedExchanges)
            {
                // When no tag maps to the exchange, FirstOrDefault yields a pair with the default
                // key, which the check below skips.
                var tag = ExchangeTypesMap.FirstOrDefault(p => p.Value.Equals(ex)).Key;

                if (!EqualityComparer<PairSearchFilterTag>.Default.Equals(tag, default)) // found a valid filter for that exchange
                    AppliedFilters.Add(tag);
            }

            foreach (var kv in MarketTypesMap)
            {
                AvailableFilters.Add(kv.Key);
            }
        }
        else
        {
            // repopulate available filters from the enum
            foreach (PairSearchFilterTag tag in Enum.GetValues(typeof(PairSearchFilterTag)))
            {
                if (tag == PairSearchFilterTag.AllExchanges || tag == PairSearchFilterTag.AllMarketTypes)
                    continue;
                AvailableFilters.Add(tag);
            }
        }

        UpdateFilters();
    }

    /// <summary>
    /// Two nulls, or the same instance, are equal through ReferenceEquals; the Count comparison
    /// returns early before the element-wise SetEquals.
    /// </summary>
    private static bool HashSetEquals<T>(HashSet<T>? a, HashSet<T>? b)
    {
        if (ReferenceEquals(a, b)) return true;
        if (a is null || b is null) return false;
        if (a.Count != b.Count) return false;
        return a.SetEquals(b);
    }

    /// <summary>
    /// A value becomes a one-element lock set; null removes the lock and restores every tag.
    /// </summary>
    public void SetLockedExchange(CommonExchangeType? commonExchange)
    {
        if (commonExchange is not null)
            SetLockedExchanges(new[] { commonExchange.Value });
        else
            SetLockedExchanges(null);
    }

    /// <summary>
    /// Tries three choices in order: the current pair in the opposite market type, then the
    /// requested pair in the linkable's own MarketType with LockedExchange taking precedence over
    /// the pair's exchange, and finally CurrencyPairDefaults.Instance.
    /// </summary>
    public async Task TrySwapMarketType(ILinkable linkable)
    {
        // Wait here the chart-only's symbols list to load because TrySwapMarketType is used after the ChartType has been changed (and pair should have been loaded)
        await _semaphoreSlim.WaitAsync();

        try
        {
            var currencyPair = GetAlternativeCurrencyPair(linkable);

            if (currencyPair is not null)
            {
                linkable.SelectedCurrencyPair = currencyPair;
            }
            else
            {
                if (linkable.RequestedCurrencyPair is not null)
                {
                    var found = GetCurrencyPair(new CurrencyPairKey(
                        linkable.RequestedCurrencyPair.Value.Symbol,
                        linkable.LockedExchange ?? linkable.RequestedCurrencyPair.Value.ExchangeType,
                        linkable.MarketType));

                    if (found is not null)
                    {
                        linkable.SelectedCurrencyPair = found;
                        return;
                    }
                }

                linkable.SelectedCurrencyPair = CurrencyPairDefaults.Instance;
            }
        }
        finally
        {
            _semaphoreSlim.Release();
        }
    }

    public CurrencyPair? GetAlternativeCurrencyPair(ILinkable linkable)
    {
        // The default placeholder has no alternative, so the caller falls through to the requested
        // pair or the default.
        if (object.Equals(linkable.SelectedCurrencyPair, CurrencyPairDefaults.Instance))
            return null;

        // A locked exchange overrides the exchange stored on the selected pair.
        return GetAlternativeCurrencyPair(new CurrencyPairKey(linkable.SelectedCurrencyPair.DisplaySymbol,
            linkable.LockedExchange ?? linkable.SelectedCurrencyPair.ExchangeType,
            linkable.SelectedCurrencyPair.MarketType));
    }

    /// <summary>
    /// Unlike the ILinkable overload, no locked exchange is applied here.
    /// </summary>
    public CurrencyPair? GetAlternativeCurrencyPair(CurrencyPair? currencyPair)
    {
        if (object.Equals(currencyPair, CurrencyPairDefaults.Instance))
            return null;

        return GetAlternativeCurrencyPair(new CurrencyPairKey(
            currencyPair.DisplaySymbol,
            currencyPair.ExchangeType,
            currencyPair.MarketType));
    }

    public CurrencyPair? GetAlternativeCurrencyPair(CurrencyPairKey currencyPair)
    {
        // Flips the market type: Spot becomes Futures, and any other value becomes Spot.
        var currencyMarketType = currencyPair.MarketType == MarketType.Spot ? MarketType.Futures : MarketType.Spot;

        return TryFindWithPrefixVariants(
            currencyPair.Symbol,
            currencyPair.ExchangeType,
            currencyMarketType);
    }

    public CurrencyPair? GetCurrencyPair(CurrencyPairKey currencyPair)
    {
        return TryFindWithPrefixVariants(
            currencyPair.Symbol,
            currencyPair.ExchangeType,
            currencyPair.MarketType);
    }

    /// <summary>
    /// Search order: the exact symbol and its numeric-prefix variants first, then each quote-asset
    /// fallback with its own numeric-prefix variants; the first match wins.
    /// </summary>
    private CurrencyPair? TryFindWithPrefixVariants(string symbol, CommonExchangeType exchangeType, MarketType marketType)
    {
        var found = TryFindWithNumericPrefixVariants(symbol, exchangeType, marketType);
        if (found is not null) return found;

        foreach (var candidate in ExchangeUtils.EnumerateQuoteAssetFallbacks(symbol))
        {
            found = TryFindWithNumericPrefixVariants(candidate, exchangeType, marketType);
            if (found is not null) return found;
        }

        return null;
    }

    private CurrencyPair? TryFindWithNumericPrefixVariants(string symbol, CommonExchangeType exchangeType, MarketType marketType)
    {
        // The plain symbol is tried before any variant, so an exact listing always takes
        // precedence.
        var pair = _exchangeInfoService.GetCurrencyPairByDisplaySymbol(symbol, exchangeType, marketType);
        if (pair is not null) return pair;

        foreach (var candidate in ExchangeUtils.EnumerateNumericPrefixVariants(symbol))
        {
            pair = _exchangeInfoService.GetCurrencyPairByDisplaySymbol(candidate, exchangeType, marketType);
            if (pair is not null) return pair;
        }

        return null;
    }

    public async Task LoadNextPageAsync(bool shouldReset = false)
    {
        List<CurrencyPair> nextPagePairs;

        try
        {
            // Concurrent calls queue here instead of being dropped, so a reset asked for during a
            // page load runs after it.
            await _loadingPageSemaphore.WaitAsync();

            if (IsCurrencyPairsLoading)
                return;

            IsCurrencyPairsLoading = true;

            // A reset restarts at page 0, and the increment further down leaves the counter at 1
            // for the next scroll load.
            if (shouldReset)
                _currentPage = 0;

            nextPagePairs = _exchangeInfoService.GetSearchedCurrencyPairs(
                CurrencyPairSearch,
                _exchangeTypeFilter,
                _marketTypeFilter,
                _currentPage);

            // Invoke runs synchronously on the UI thread, so the page is applied before the
            // counter advances and the collection only changes on the dispatcher thread.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                if (shouldReset)
                {
                    // SearchRestored is raised before the list is replaced, so handlers run while
                    // the old items are still present.
                    SearchRestored?.Invoke(this, EventArgs.Empty);
                    CurrencyPairs.Reset(nextPagePairs);
                }
                else
                {
                    CurrencyPairs.AddRange(nextPagePairs, NotifyCollectionChangedAction.Reset);
                }
            });

            // The page counter only advances after a page has been applied. If the fetch or
            // dispatch throws, it stays where it was.
            _currentPage++;
        }
        finally
        {
            // Cleared even on failure, so a later call is not blocked by a stale loading flag.
            IsCurrencyPairsLoading = false;
            _loadingPageSemaphore.Release();
        }
    }

    /// <summary>
    /// Adds restored tags to the current applied set without clearing it. Placeholders are skipped,
    /// and so are tags not currently offered, such as exchanges hidden by a lock. Setting the
    /// search text also restarts the debounce timer, so a second reset load can follow the one from
    /// UpdateFilters.
    /// </summary>
    public void LoadState(PairSearchStateSaveModel? state)
    {
        if (state == null) return;
        CurrencyPairSearch = state.CurrencyPairSearch ?? string.Empty;
        var appliedFilters = state.AppliedFilters ?? [];
        foreach (var tag in appliedFilters)
        {
            if (tag is PairSearchFilterTag.AllExchanges or PairSearchFilterTag.AllMarketTypes) continue;
            if (!AvailableFilters.Contains(tag)) continue;
            AvailableFilters.Remove(tag);
            AddEnumToCollectionSorted(tag, AppliedFilters);
        }

        UpdateFilters();
    }

    /// <summary>
    /// Placeholders are left out because UpdateFilters derives them again after LoadState.
    /// </summary>
    public PairSearchStateSaveModel GetState()
    {
        var appliedFilters = AppliedFilters
            .Where(t => t != PairSearchFilterTag.AllExchanges && t != PairSearchFilterTag.AllMarketTypes)
            .ToList();
        return new PairSearchStateSaveModel
        {
            CurrencyPairSearch = CurrencyPairSearch ?? string.Empty,
            AppliedFilters = appliedFilters
        };
    }
}
