/*
 * Holds one watchlist group: a set of currency pairs plus lists of pair keys that were loaded or
 * found unavailable. Each add, remove and clear raises a CurrencyPairs notification only when the
 * set actually changed, judged by the HashSet return value or a count comparison.
 * AddFilterCurrencyPair also stamps the pair with this group's type.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Primitives.Models.Watchlist;

public class WatchlistGroupModel : NotifyPropertyChangedBase
{
    private HashSet<CurrencyPair> currencyPairs = [];
    private WatchlistGroupType type;
    
    public WatchlistGroupType Type {
        get => type;
        set => type = value;
    }

    public IReadOnlySet<CurrencyPair> CurrencyPairs => currencyPairs;

    /// <summary>
    /// The watchlist configuration that holds this group beside the others.
    /// </summary>
    public JalbeDex.ApplicationCore.Configurations.Watchlist.WatchlistModelsConfiguration Watchlist { get; set; } = null!;

    /// <summary>
    /// Adds the pair and tags it with this group's type.
    /// </summary>
    public Task AddFilterCurrencyPair(CurrencyPair currencyPair)
    {
        Add(currencyPair);
        // Runs even when the pair was already in the set, so a duplicate is still re-tagged.
        currencyPair.WatchlistGroup = Type;
        return Task.CompletedTask;
    }
    /// <summary>
    /// Holds null, hidden by null!, until LoadedCurrencyPairs is assigned.
    /// </summary>
    List<CurrencyPairKey> loadedCurrencyPairs = null!;
    List<CurrencyPairKey> unavailableCurrencyPairs = [];

    public List<CurrencyPairKey> LoadedCurrencyPairs
    {
        get => loadedCurrencyPairs;
        set => loadedCurrencyPairs = value;
    }
    
    public List<CurrencyPairKey> UnavailableCurrencyPairs
    {
        get => unavailableCurrencyPairs;
        set => unavailableCurrencyPairs = value;
    }

    /// <summary>
    /// For a group that is not None, with a type value of 3 and 4 pairs, this gives the localized
    /// group label followed by "3: 4 symbols".
    /// </summary>
    public string DisplayInfo => Type == WatchlistGroupType.None ? L.NoneWatchlistGroup ?? "" : $"{L.WatchlistGroup + (int)Type}: {CurrencyPairs.Count} symbols";

    public void Add(CurrencyPair currencyPair)
    {
        if (currencyPairs.Add(currencyPair))
            OnPropertyChanged(nameof(CurrencyPairs));
    }

    public void Add(IEnumerable<CurrencyPair> currencyPairs)
    {
        int currentCount = this.currencyPairs.Count;
        
        this.currencyPairs.UnionWith(currencyPairs);
        
        // UnionWith skips pairs already present, so an empty or all-duplicate input leaves the
        // count unchanged and raises nothing.
        if (this.currencyPairs.Count != currentCount)
            OnPropertyChanged(nameof(CurrencyPairs));
    }

    public void Remove(CurrencyPair currencyPair)
    {
        if (currencyPairs.Remove(currencyPair))
            OnPropertyChanged(nameof(CurrencyPairs));
    }

    public void Remove(IEnumerable<CurrencyPair> currencyPairs)
    {
        int currentCount = this.currencyPairs.Count;
        
        this.currencyPairs.ExceptWith(currencyPairs);
        
        if (this.currencyPairs.Count != currentCount)
            OnPropertyChanged(nameof(CurrencyPairs));
    }

    public void Clear()
    {
        int currentCount = currencyPairs.Count;
        
        currencyPairs.Clear();
        
        // The count only differs when the set held items, so clearing an empty group raises
        // nothing.
        if (currencyPairs.Count != currentCount)
            OnPropertyChanged(nameof(CurrencyPairs));
    }
}
