/*
 * Holds one watchlist's state: the currency-pair lists it shows or bans, the exchange and market
 * keys it covers, its column layout, and a set of numeric filter thresholds, each with an on/off
 * flag. Filters are switched through EnableFilter and DisableFilter. These keep the enabledFilters
 * set and route each tag through a per-filter handler that flips the flag and, on disable, nulls
 * the threshold so its getter falls back to a default from the configuration or
 * ScreenerMetricsUtils. Threshold setters validate through ScreenerMetricsUtils and pass a
 * filters-changed callback to SetProperty. Reset and loss of paid access raise
 * WatchlistModelFiltersOnReset instead. Flags can also be set directly, after which
 * SyncEnabledFilters rebuilds the tag set from them, and the paywall coordinator built from this
 * instance is released in Dispose.
 */
using JalbeDex.ApplicationCore.Configurations.Watchlist;
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Localization.Services;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Paywall;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Screener;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.ApplicationCore.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Chart = JalbeDex.ApplicationCore.Primitives.Models.Chart;

#pragma warning disable CA1873

namespace JalbeDex.ApplicationCore.Primitives.Models.Watchlist;

public class WatchlistModel
	:
	DynamicLocalizedNotifyPropertyChangedBase,
	IWatchlistMetricsConfigurable,
	IScreenerMetricsConfigurable,
	IWatchlistEnabledMetricsConfigurable,
	IScreenerEnabledMetricsConfigurable,
	IPaywallAware,
	IDisposable
{
	/// <summary>
	/// Source of the default for each threshold whose backing field is null and whose getter reads
	/// from it: NATR, BTC correlation, relative volume, the three change percents, volatility,
	/// volatility expand and impulse percent. The constructor overwrites the null initializer.
	/// </summary>
	private readonly WatchlistGenericConfiguration configuration = null!;
	/// <summary>
	/// Maps every filter tag used here to the handler that flips its flag and clears its threshold.
	/// EnableFilter, DisableFilter and SetAccessAsync index it directly, so a tag with no entry
	/// throws KeyNotFoundException.
	/// </summary>
	private readonly Dictionary<WatchlistFilterTag, Action<bool>> filterEnabledFlagHandlers;
	/// <summary>
	/// Built from this instance at the end of the constructor and disposed in Dispose, so this
	/// model owns it.
	/// </summary>
	private readonly PaywallAccessCoordinator paywallAccessCoordinator;

	public Guid Id
	{
		get => id;
		set => id = value;
	}
	/// <summary>
	/// Each new instance gets a fresh Guid, and the public setter lets a caller replace it.
	/// </summary>
	private Guid id = Guid.NewGuid();

	private string title = null!;
	public required string Title
	{
		get => title;
		set => SetProperty(ref title, value);
	}

	/// <summary>
	/// Four independent lists: AddBannedCurrencyPair keeps a pair in BannedCurrencyPairs and out of
	/// the other three, and ClearWatchlist empties the other three but leaves the bans.
	/// </summary>
	public List<Chart::CurrencyPair> StaticCurrencyPairs { get; set; } = [];
	public List<Chart::CurrencyPair> FilteredCurrencyPairs { get; set; } = [];
	public List<Chart::CurrencyPair> DisplayedCurrencyPairs { get; set; } = [];
	public List<Chart::CurrencyPair> BannedCurrencyPairs { get; set; } = [];

	/// <summary>
	/// Both sets are required, so every object initializer must supply them. CreateEmpty starts
	/// with no enabled keys and with every supported exchange, in both Spot and Futures, as
	/// filtering keys.
	/// </summary>
	public required HashSet<ExchangeAndMarketTypeKey> EnabledExchangeAndMarketTypeKeys { get; set; }
	public required HashSet<ExchangeAndMarketTypeKey> FilteringExchangeAndMarketTypeKeys { get; set; }

	/// <summary>
	/// The field is readonly, so the property always returns this same set and callers change its
	/// contents in place.
	/// </summary>
	private readonly HashSet<CommonExchangeType> unavailableExchanges = [];
	public HashSet<CommonExchangeType> UnavailableExchanges => unavailableExchanges;

	public List<CurrencyPairKey> LoadedBannedCurrencyPairs { get; set; } = null!;

	/// <summary>
	/// True while the filters service rebuilds this watchlist's filtered pairs; data updates that
	/// arrive meanwhile are left to the rebuild.
	/// </summary>
	public bool IsFiltering
	{
		get => isFiltering;
		set => SetProperty(ref isFiltering, value);
	}
	private bool isFiltering;

	/// <summary>
	/// The filtering markets that are not enabled.
	/// </summary>
	public IReadOnlySet<ExchangeAndMarketTypeKey> DisabledMarketTypeKeys =>
		FilteringExchangeAndMarketTypeKeys.Except(EnabledExchangeAndMarketTypeKeys).ToHashSet();

	/// <summary>
	/// A banned pair leaves the shown lists and stays out until it is unbanned.
	/// </summary>
	public Task AddBannedCurrencyPair(Chart::CurrencyPair currencyPair)
	{
		// Contains prevents a second copy, but the removals and the notification below still run
		// when the pair was already banned.
		if (!BannedCurrencyPairs.Contains(currencyPair))
		{
			BannedCurrencyPairs.Add(currencyPair);
		}

		// The three removals match by the pair's equality, and a list that does not hold the pair
		// is simply left unchanged.
		StaticCurrencyPairs.Remove(currencyPair);
		FilteredCurrencyPairs.Remove(currencyPair);
		DisplayedCurrencyPairs.Remove(currencyPair);
		// Only BannedCurrencyPairs is announced; the three lists that shrank raise no property
		// change of their own.
		OnPropertyChanged(nameof(BannedCurrencyPairs));
		return Task.CompletedTask;
	}

	public Task RemoveBannedCurrencyPair(Chart::CurrencyPair currencyPair)
	{
		// Unbanning does not put the pair back into any shown list, and the notification fires
		// only when the pair was actually in the banned list.
		if (BannedCurrencyPairs.Remove(currencyPair))
		{
			OnPropertyChanged(nameof(BannedCurrencyPairs));
		}

		return Task.CompletedTask;
	}

	/// <summary>
	/// Empties the shown pairs and switches every market off; bans are kept.
	/// </summary>
	public Task ClearWatchlist()
	{
		// FilteringExchangeAndMarketTypeKeys and the banned list are left as they are.
		StaticCurrencyPairs.Clear();
		FilteredCurrencyPairs.Clear();
		DisplayedCurrencyPairs.Clear();
		EnabledExchangeAndMarketTypeKeys.Clear();
		// Only the enabled-keys change is announced; the cleared pair lists raise no notification
		// here.
		OnPropertyChanged(nameof(EnabledExchangeAndMarketTypeKeys));
		return Task.CompletedTask;
	}
	/// <summary>
	/// Set only by the constructor, which always puts Symbol first.
	/// </summary>
	public List<WatchlistColumn> Columns { get; private set; } = null!;
	public bool IsSortByFlagEnabled { get; set; } = false;

	/// <summary>
	/// The mode is stored without raising WatchlistModelFiltersChanged. Every threshold field
	/// starts null, so each getter returns its default until a value is written.
	/// </summary>
	public WatchlistModel(
		WatchlistGenericConfiguration watchlistGenericConfiguration,
		WatchlistFilteringMode filteringMode,
		List<WatchlistColumn>? loadedColumns,
		CreatePaywallAccessCoordinator createPaywallAccessCoordinator)
	{
		configuration = watchlistGenericConfiguration;
		WatchlistFilteringMode = filteringMode;

		// With no saved layout, the columns default to Symbol, Price and 24h change.
		if (loadedColumns == null)
		{
			Columns =
			[
				WatchlistColumn.Symbol,
				WatchlistColumn.Price,
				WatchlistColumn.ChangePercent24h
			];
		}
		else
		{
			// Symbol goes to the front exactly once, and the HashSet drops duplicates from the
			// rest. Loaded [Price, Symbol, Price] gives Symbol, then Price.
			Columns = [WatchlistColumn.Symbol];
			HashSet<WatchlistColumn> otherColumns = loadedColumns.ToHashSet();
			otherColumns.Remove(WatchlistColumn.Symbol);
			Columns.AddRange(otherColumns);
		}

		filterEnabledFlagHandlers = new Dictionary<WatchlistFilterTag, Action<bool>>
		{
			[WatchlistFilterTag.Price] = PriceThresholdEnabledFlagChange,
			[WatchlistFilterTag.Volume24h] = Volume24hThresholdEnabledFlagChange,
			[WatchlistFilterTag.Natr] = NatrThresholdEnabledFlagChange,
			[WatchlistFilterTag.BtcCorr] = BtcCorrelationThresholdEnabledFlagChange,
			[WatchlistFilterTag.RelativeVolume] = RelativeVolumeThresholdEnabledFlagChange,
			[WatchlistFilterTag.ChangePercent1h] = MinChangePercent1hEnabledFlagChange,
			[WatchlistFilterTag.ChangePercent4h] = MinChangePercent4hEnabledFlagChange,
			[WatchlistFilterTag.ChangePercent24h] = MinChangePercent24hEnabledFlagChange,
			[WatchlistFilterTag.Volatility] = VolatilityThresholdEnabledFlagChange,
			[WatchlistFilterTag.VolatilityExpand] = VolatilityExpandThresholdEnabledFlagChange,
			[WatchlistFilterTag.ImpulsePercent] = ImpulsePercentThresholdEnabledFlagChange,
			[WatchlistFilterTag.Trades5m] = Trades5mThresholdEnabledFlagChange,
			[WatchlistFilterTag.Trades1h] = Trades1hThresholdEnabledFlagChange,
			[WatchlistFilterTag.Trades4h] = Trades4hThresholdEnabledFlagChange,
			[WatchlistFilterTag.Trades24h] = Trades24hThresholdEnabledFlagChange,
			[WatchlistFilterTag.VolumeExpand] = VolumeExpandThresholdEnabledFlagChange,
			[WatchlistFilterTag.Funding] = FundingThresholdEnabledFlagChange
		};

		// Created last, so the factory, which receives this instance, finds every other field
		// already set.
		paywallAccessCoordinator = createPaywallAccessCoordinator(this);
	}

	/// <summary>
	/// Builds a new watchlist with filtering disabled, the default columns, the localized
	/// new-watchlist title and no enabled markets.
	/// </summary>
	public static WatchlistModel CreateEmpty(
		WatchlistGenericConfiguration watchlistGenericConfiguration,
		CreatePaywallAccessCoordinator createPaywallAccessCoordinator)
	{
		HashSet<ExchangeAndMarketTypeKey> filteringKeys = [];
		// Each supported exchange contributes a Spot key and a Futures key, so three exchanges
		// give six filtering keys.
		foreach (CommonExchangeType exchange in ExchangeUtils.JalbeDexWatchlistSupportedExchanges)
		{
			filteringKeys.Add(new(exchange, MarketType.Spot));
			filteringKeys.Add(new(exchange, MarketType.Futures));
		}

		return new(
			watchlistGenericConfiguration,
			WatchlistFilteringMode.Disabled,
			loadedColumns: null,
			createPaywallAccessCoordinator)
		{
			Title = L.Instance.NewWatchlistText,
			EnabledExchangeAndMarketTypeKeys = [],
			FilteringExchangeAndMarketTypeKeys = filteringKeys
		};
	}

	/// <summary>
	/// Turns off every enabled filter, then sets the mode to Disabled directly. Listeners get one
	/// WatchlistModelFiltersChanged per disabled filter and a final WatchlistModelFiltersOnReset,
	/// but no changed event for the mode.
	/// </summary>
	public void Reset()
	{
		// ToList copies the set first because DisableFilter removes from enabledFilters, and
		// changing a HashSet while enumerating it throws InvalidOperationException.
		foreach (WatchlistFilterTag filterTag in EnabledFilters.ToList())
		{
			DisableFilter(filterTag);
		}

		WatchlistFilteringMode = WatchlistFilteringMode.Disabled;
		WatchlistModelFiltersOnReset?.Invoke(this);
	}

	public IReadOnlySet<WatchlistFilterTag> EnabledFilters => enabledFilters;
	/// <summary>
	/// Kept in step with the flags by EnableFilter and DisableFilter, or copied from them by
	/// SyncEnabledFilters.
	/// </summary>
	private readonly HashSet<WatchlistFilterTag> enabledFilters = [];

	/// <summary>
	/// Changed by ChangeFilteringMode, which notifies, or by Reset, which raises no changed event
	/// for it.
	/// </summary>
	public WatchlistFilteringMode WatchlistFilteringMode { get; private set; }
	/// <summary>
	/// Needs both a mode other than Disabled and at least one enabled filter. A non-Disabled mode
	/// with an empty filter set still reads false.
	/// </summary>
	public bool IsFilteringEnabled => WatchlistFilteringMode is not WatchlistFilteringMode.Disabled
		&& EnabledFilters.Any();

	/// <summary>
	/// Raises WatchlistModelFiltersChanged even when the new mode equals the current one.
	/// </summary>
	public void ChangeFilteringMode(WatchlistFilteringMode filteringMode)
	{
		WatchlistFilteringMode = filteringMode;
		NotifyWatchlistModelFiltersChanged();
	}

	public void EnableFilter(WatchlistFilterTag filterTag)
	{
		// HashSet.Add returns false for a tag that is already enabled, so a repeated call neither
		// reruns the handler nor raises the event.
		if (enabledFilters.Add(filterTag))
		{
			filterEnabledFlagHandlers[filterTag](true);
			NotifyWatchlistModelFiltersChanged();
		}
	}

	public void DisableFilter(WatchlistFilterTag filterTag)
	{
		// Same guard on removal: disabling a tag that is not enabled does nothing.
		if (enabledFilters.Remove(filterTag))
		{
			filterEnabledFlagHandlers[filterTag](false);
			NotifyWatchlistModelFiltersChanged();
		}
	}

	/// <summary>
	/// Flags written through their plain setters never reach enabledFilters, and this method copies
	/// all seventeen across. It raises no event and does not touch any threshold.
	/// </summary>
	public void SyncEnabledFilters()
	{
		// Clearing first means a flag that is now false also drops its tag.
		enabledFilters.Clear();

		if (PriceThresholdEnabled)
		{
			enabledFilters.Add(WatchlistFilterTag.Price);
		}

		if (Volume24hThresholdEnabled)
		{
			enabledFilters.Add(WatchlistFilterTag.Volume24h);
		}

		if (NatrThresholdEnabled)
		{
			enabledFilters.Add(WatchlistFilterTag.Natr);
		}

		if (BtcCorrelationThresholdEnabled)
		{
			enabledFilters.Add(WatchlistFilterTag.BtcCorr);
		}

		if (RelativeVolumeThresholdEnabled)
		{
			enabledFilters.Add(WatchlistFilterTag.RelativeVolume);
		}

		if (MinChangePercent1hEnabled)
		{
			enabledFilters.Add(WatchlistFilterTag.ChangePercent1h);
		}

		if (MinChangePercent4hEnabled)
		{
			enabledFilters.Add(WatchlistFilterTag.ChangePercent4h);
		}

		if (MinChangePercent24hEnabled)
		{
			enabledFilters.Add(WatchlistFilterTag.ChangePercent24h);
		}

		if (VolatilityThresholdEnabled)
		{
			enabledFilters.Add(WatchlistFilterTag.Volatility);
		}

		if (VolatilityExpandThresholdEnabled)
		{
			enabledFilters.Add(WatchlistFilterTag.VolatilityExpand);
		}

		if (ImpulsePercentThresholdEnabled)
		{
			enabledFilters.Add(WatchlistFilterTag.ImpulsePercent);
		}

		if (Trades5mThresholdEnabled)
		{
			enabledFilters.Add(WatchlistFilterTag.Trades5m);
		}

		if (Trades1hThresholdEnabled)
		{
			enabledFilters.Add(WatchlistFilterTag.Trades1h);
		}

		if (Trades4hThresholdEnabled)
		{
			enabledFilters.Add(WatchlistFilterTag.Trades4h);
		}

		if (Trades24hThresholdEnabled)
		{
			enabledFilters.Add(WatchlistFilterTag.Trades24h);
		}

		if (VolumeExpandThresholdEnabled)
		{
			enabledFilters.Add(WatchlistFilterTag.VolumeExpand);
		}

		if (FundingThresholdEnabled)
		{
			enabledFilters.Add(WatchlistFilterTag.Funding);
		}
	}

	/// <summary>
	/// Enabling keeps whatever value the backing field already holds. Disabling sets it to null so
	/// the public getter falls back to its default. The field is written directly rather than
	/// through SetProperty, so only propertyName is announced and the filters-changed callback is
	/// not invoked from here.
	/// </summary>
	private void ThresholdEnabledFlagChange(
		bool isEnabled,
		ref decimal? threshold,
		string propertyName)
	{
		if (!isEnabled)
		{
			threshold = null;
		}

		OnPropertyChanged(propertyName);
	}

	/// <summary>
	/// Also handed to SetProperty as its callback by every threshold setter.
	/// </summary>
	private void NotifyWatchlistModelFiltersChanged()
	{
		WatchlistModelFiltersChanged?.Invoke(this);
	}

	/// <summary>
	/// Use one handler because of the scope of possible filters is too big (just in clean UI view).
	/// </summary>
	public event Action<WatchlistModel>? WatchlistModelFiltersChanged;
	/// <summary>
	/// Raised by Reset, and by SetAccessAsync when it switches off paid filters.
	/// </summary>
	public event Action<WatchlistModel>? WatchlistModelFiltersOnReset;

	/// <summary>
	/// Thousands view of PriceThreshold: 2500 reads as 2.5, and writing 3 stores 3000 through the
	/// validating PriceThreshold setter.
	/// </summary>
	public decimal PriceThresholdInThousands
	{
		get => PriceThreshold / 1000m;
		set => PriceThreshold = value * 1000m;
	}

	/// <summary>
	/// Millions view: a Volume24hThreshold of 5,000,000 reads as 5.
	/// </summary>
	public decimal VolumeThresholdInMillions
	{
		get => Volume24hThreshold / 1_000_000m;
		set => Volume24hThreshold = value * 1_000_000m;
	}

	public decimal Trades5mThresholdInThousands
	{
		get => Trades5mThreshold / 1_000m;
		set => Trades5mThreshold = value * 1_000m;
	}

	public decimal Trades1hThresholdInThousands
	{
		get => Trades1hThreshold / 1_000m;
		set => Trades1hThreshold = value * 1_000m;
	}

	public decimal Trades4hThresholdInThousands
	{
		get => Trades4hThreshold / 1_000m;
		set => Trades4hThreshold = value * 1_000m;
	}

	/// <summary>
	/// Trades24h uses millions while the shorter windows use thousands, so 2,000,000 trades reads
	/// as 2.
	/// </summary>
	public decimal Trades24hThresholdInMillions
	{
		get => Trades24hThreshold / 1_000_000m;
		set => Trades24hThreshold = value * 1_000_000m;
	}

	/// <summary>
	/// Whole-percent view of a fraction: 0.256 reads as 26, and because Math.Round defaults to
	/// rounding half to even, 0.125 reads as 12. Writing 30 stores 0.3.
	/// </summary>
	public decimal VolatilityExpandThresholdPercent
	{
		get => Math.Round(VolatilityExpandThreshold * 100m, 0);
		set => VolatilityExpandThreshold = value / 100m;
	}

	/// <summary>
	/// Same fraction-to-whole-percent conversion, applied to VolumeExpandThreshold.
	/// </summary>
	public decimal VolumeExpandThresholdPercent
	{
		get => Math.Round(VolumeExpandThreshold * 100m, 0);
		set => VolumeExpandThreshold = value / 100m;
	}

	/// <summary>
	/// Reads fall back to a ScreenerMetricsUtils default while the field is null. Writes are
	/// validated first, then SetProperty also receives the filters-changed notifier and the name of
	/// PriceThresholdInThousands, the view derived from this value.
	/// </summary>
	public decimal PriceThreshold
	{
		get => priceThreshold ?? ScreenerMetricsUtils.DefaultPriceThreshold;
		set => SetProperty(
			ref priceThreshold,
			ScreenerMetricsUtils.ValidatePositivePercent(value, 1),
			NotifyWatchlistModelFiltersChanged,
			nameof(PriceThresholdInThousands));
	}
	private decimal? priceThreshold;

	/// <summary>
	/// Same pattern as price, naming VolumeThresholdInMillions as the derived view.
	/// </summary>
	public decimal Volume24hThreshold
	{
		get => volume24hThreshold ?? ScreenerMetricsUtils.DefaultVolume24hThreshold;
		set => SetProperty(
			ref volume24hThreshold,
			ScreenerMetricsUtils.ValidatePositivePercent(value, 1),
			NotifyWatchlistModelFiltersChanged,
			nameof(VolumeThresholdInMillions));
	}
	private decimal? volume24hThreshold;

	/// <summary>
	/// Unlike price and volume, the NATR default comes from the injected configuration, and there
	/// is no scaled view to name.
	/// </summary>
	public decimal NatrThreshold
	{
		get => natrThreshold ?? configuration.NatrThreshold;
		set => SetProperty(
			ref natrThreshold,
			ScreenerMetricsUtils.ValidatePositivePercent(value, 1),
			NotifyWatchlistModelFiltersChanged);
	}
	private decimal? natrThreshold;

	/// <summary>
	/// Validated with ValidateBtcCorrelation, the only threshold here that does not use
	/// ValidatePositivePercent.
	/// </summary>
	public decimal BtcCorrelationThreshold
	{
		get => btcCorrelationThreshold ?? configuration.BtcCorrelationThreshold;
		set => SetProperty(
			ref btcCorrelationThreshold,
			ScreenerMetricsUtils.ValidateBtcCorrelation(value),
			NotifyWatchlistModelFiltersChanged);
	}
	private decimal? btcCorrelationThreshold;

	public decimal RelativeVolumeThreshold
	{
		get => relativeVolumeThreshold ?? configuration.RelativeVolumeThreshold;
		set => SetProperty(
			ref relativeVolumeThreshold,
			ScreenerMetricsUtils.ValidatePositivePercent(value, 1),
			NotifyWatchlistModelFiltersChanged);
	}
	private decimal? relativeVolumeThreshold;

	public decimal MinChangePercent1h
	{
		get => minChangePercent1h ?? configuration.MinChangePercent1h;
		set => SetProperty(
			ref minChangePercent1h,
			ScreenerMetricsUtils.ValidatePositivePercent(value, 1),
			NotifyWatchlistModelFiltersChanged);
	}
	private decimal? minChangePercent1h;

	public decimal MinChangePercent4h
	{
		get => minChangePercent4h ?? configuration.MinChangePercent4h;
		set => SetProperty(
			ref minChangePercent4h,
			ScreenerMetricsUtils.ValidatePositivePercent(value, 1),
			NotifyWatchlistModelFiltersChanged);
	}
	private decimal? minChangePercent4h;

	public decimal MinChangePercent24h
	{
		get => minChangePercent24h ?? configuration.MinChangePercent24h;
		set => SetProperty(
			ref minChangePercent24h,
			ScreenerMetricsUtils.ValidatePositivePercent(value, 1),
			NotifyWatchlistModelFiltersChanged);
	}
	private decimal? minChangePercent24h;

	public decimal VolatilityThreshold
	{
		get => volatilityThreshold ?? configuration.VolatilityThreshold;
		set => SetProperty(
			ref volatilityThreshold,
			ScreenerMetricsUtils.ValidatePositivePercent(value, 1),
			NotifyWatchlistModelFiltersChanged);
	}
	private decimal? volatilityThreshold;

	/// <summary>
	/// Stored as a fraction and shown as a whole percent through VolatilityExpandThresholdPercent;
	/// the default comes from the configuration.
	/// </summary>
	public decimal VolatilityExpandThreshold
	{
		get => volatilityExpandThreshold ?? configuration.VolatilityExpandThreshold;
		set => SetProperty(
			ref volatilityExpandThreshold,
			ScreenerMetricsUtils.ValidatePositivePercent(value, 1),
			NotifyWatchlistModelFiltersChanged);
	}
	private decimal? volatilityExpandThreshold;

	public decimal ImpulsePercentThreshold
	{
		get => impulsePercentThreshold ?? configuration.ImpulsePercentThreshold;
		set => SetProperty(
			ref impulsePercentThreshold,
			ScreenerMetricsUtils.ValidatePositivePercent(value, 1),
			NotifyWatchlistModelFiltersChanged);
	}
	private decimal? impulsePercentThreshold;

	/// <summary>
	/// Default from ScreenerMetricsUtils, with Trades5mThresholdInThousands named as the derived
	/// view in the same SetProperty call.
	/// </summary>
	public decimal Trades5mThreshold
	{
		get => trades5mThreshold ?? ScreenerMetricsUtils.DefaultTrades5mThreshold;
		set => SetProperty(
			ref trades5mThreshold,
			ScreenerMetricsUtils.ValidatePositivePercent(value, 1),
			NotifyWatchlistModelFiltersChanged,
			nameof(Trades5mThresholdInThousands));
	}
	private decimal? trades5mThreshold;

	public decimal Trades1hThreshold
	{
		get => trades1hThreshold ?? ScreenerMetricsUtils.DefaultTrades1hThreshold;
		set => SetProperty(
			ref trades1hThreshold,
			ScreenerMetricsUtils.ValidatePositivePercent(value, 1),
			NotifyWatchlistModelFiltersChanged,
			nameof(Trades1hThresholdInThousands));
	}
	private decimal? trades1hThreshold;

	public decimal Trades4hThreshold
	{
		get => trades4hThreshold ?? ScreenerMetricsUtils.DefaultTrades4hThreshold;
		set => SetProperty(
			ref trades4hThreshold,
			ScreenerMetricsUtils.ValidatePositivePercent(value, 1),
			NotifyWatchlistModelFiltersChanged,
			nameof(Trades4hThresholdInThousands));
	}
	private decimal? trades4hThreshold;

	public decimal Trades24hThreshold
	{
		get => trades24hThreshold ?? ScreenerMetricsUtils.DefaultTrades24hThreshold;
		set => SetProperty(
			ref trades24hThreshold,
			ScreenerMetricsUtils.ValidatePositivePercent(value, 1),
			NotifyWatchlistModelFiltersChanged,
			nameof(Trades24hThresholdInMillions));
	}
	private decimal? trades24hThreshold;

	/// <summary>
	/// Default from ScreenerMetricsUtils rather than from the configuration.
	/// </summary>
	public decimal VolumeExpandThreshold
	{
		get => volumeExpandThreshold ?? ScreenerMetricsUtils.DefaultVolumeExpandThreshold;
		set => SetProperty(
			ref volumeExpandThreshold,
			ScreenerMetricsUtils.ValidatePositivePercent(value, 1),
			NotifyWatchlistModelFiltersChanged);
	}
	private decimal? volumeExpandThreshold;

	/// <summary>
	/// Validated with 3 as the second argument, where every other ValidatePositivePercent call here
	/// passes 1.
	/// </summary>
	public decimal FundingThreshold
	{
		get => fundingThreshold ?? ScreenerMetricsUtils.DefaultFundingThreshold;
		set => SetProperty(
			ref fundingThreshold,
			ScreenerMetricsUtils.ValidatePositivePercent(value, 3),
			NotifyWatchlistModelFiltersChanged);
	}
	private decimal? fundingThreshold;

	/// <summary>
	/// Each flag has a plain setter with no notification and no effect on enabledFilters. The
	/// FlagChange handlers below announce the change and clear the threshold.
	/// </summary>
	public bool PriceThresholdEnabled
	{
		get => priceThresholdEnabled;
		set => priceThresholdEnabled = value;
	}
	private bool priceThresholdEnabled;

	public bool Volume24hThresholdEnabled
	{
		get => volume24hThresholdEnabled;
		set => volume24hThresholdEnabled = value;
	}
	private bool volume24hThresholdEnabled;

	public bool NatrThresholdEnabled
	{
		get => natrThresholdEnabled;
		set => natrThresholdEnabled = value;
	}
	private bool natrThresholdEnabled;

	public bool BtcCorrelationThresholdEnabled
	{
		get => btcCorrelationThresholdEnabled;
		set => btcCorrelationThresholdEnabled = value;
	}
	private bool btcCorrelationThresholdEnabled;

	public bool RelativeVolumeThresholdEnabled
	{
		get => relativeVolumeThresholdEnabled;
		set => relativeVolumeThresholdEnabled = value;
	}
	private bool relativeVolumeThresholdEnabled;

	public bool MinChangePercent1hEnabled
	{
		get => minChangePercent1hEnabled;
		set => minChangePercent1hEnabled = value;
	}
	private bool minChangePercent1hEnabled;

	public bool MinChangePercent4hEnabled
	{
		get => minChangePercent4hEnabled;
		set => minChangePercent4hEnabled = value;
	}
	private bool minChangePercent4hEnabled;

	public bool MinChangePercent24hEnabled
	{
		get => minChangePercent24hEnabled;
		set => minChangePercent24hEnabled = value;
	}
	private bool minChangePercent24hEnabled;

	public bool VolatilityThresholdEnabled
	{
		get => volatilityThresholdEnabled;
		set => volatilityThresholdEnabled = value;
	}
	private bool volatilityThresholdEnabled;

	public bool VolatilityExpandThresholdEnabled
	{
		get => volatilityExpandThresholdEnabled;
		set => volatilityExpandThresholdEnabled = value;
	}
	private bool volatilityExpandThresholdEnabled;

	public bool ImpulsePercentThresholdEnabled
	{
		get => impulsePercentThresholdEnabled;
		set => impulsePercentThresholdEnabled = value;
	}
	private bool impulsePercentThresholdEnabled;

	public bool Trades5mThresholdEnabled
	{
		get => trades5mThresholdEnabled;
		set => trades5mThresholdEnabled = value;
	}
	private bool trades5mThresholdEnabled;

	public bool Trades1hThresholdEnabled
	{
		get => trades1hThresholdEnabled;
		set => trades1hThresholdEnabled = value;
	}
	private bool trades1hThresholdEnabled;

	public bool Trades4hThresholdEnabled
	{
		get => trades4hThresholdEnabled;
		set => trades4hThresholdEnabled = value;
	}
	private bool trades4hThresholdEnabled;

	public bool Trades24hThresholdEnabled
	{
		get => trades24hThresholdEnabled;
		set => trades24hThresholdEnabled = value;
	}
	private bool trades24hThresholdEnabled;

	public bool VolumeExpandThresholdEnabled
	{
		get => volumeExpandThresholdEnabled;
		set => volumeExpandThresholdEnabled = value;
	}
	private bool volumeExpandThresholdEnabled;

	public bool FundingThresholdEnabled
	{
		get => fundingThresholdEnabled;
		set => fundingThresholdEnabled = value;
	}
	private bool fundingThresholdEnabled;

	/// <summary>
	/// Acts only when access is now false; regaining access changes nothing here.
	/// </summary>
	public Task SetAccessAsync(
		bool currentAccess,
		bool previousAccess)
	{
		if (!currentAccess)
		{
			// The snapshot is filtered by PaidFeaturesMapper.IsPaidFeature, so the loop runs over
			// a set separate from enabledFilters.
			HashSet<WatchlistFilterTag> paidEnabledFilters = [.. enabledFilters
				.ToHashSet()
				.Where(PaidFeaturesMapper.IsPaidFeature)];

			if (paidEnabledFilters.Any())
			{
				foreach (WatchlistFilterTag filterTag in paidEnabledFilters)
				{
					// Each handler turns off the flag and nulls the threshold without going
					// through DisableFilter, so no WatchlistModelFiltersChanged is raised per
					// filter.
					filterEnabledFlagHandlers[filterTag](false);
				}

				// One reset notification covers the whole batch, and none is raised when no paid
				// filter was on.
				WatchlistModelFiltersOnReset?.Invoke(this);
			}
		}

		return Task.CompletedTask;
	}

	/// <summary>
	/// Releases the coordinator this model created in its constructor.
	/// </summary>
	public void Dispose()
	{
		paywallAccessCoordinator.Dispose();
	}

	/// <summary>
	/// Returns early when the flag already has the requested value, so repeated calls raise
	/// nothing. Otherwise it sets and announces the flag, then ThresholdEnabledFlagChange nulls the
	/// threshold on disable, making PriceThreshold read ScreenerMetricsUtils.DefaultPriceThreshold
	/// again.
	/// </summary>
	private void PriceThresholdEnabledFlagChange(bool isEnabled)
	{
		if (isEnabled == PriceThresholdEnabled)
		{
			return;
		}

		PriceThresholdEnabled = isEnabled;
		OnPropertyChanged(nameof(PriceThresholdEnabled));
		ThresholdEnabledFlagChange(isEnabled, ref priceThreshold, nameof(PriceThreshold));
	}

	/// <summary>
	/// When switched off, Volume24hThreshold reads ScreenerMetricsUtils.DefaultVolume24hThreshold
	/// again.
	/// </summary>
	private void Volume24hThresholdEnabledFlagChange(bool isEnabled)
	{
		if (isEnabled == Volume24hThresholdEnabled)
		{
			return;
		}

		Volume24hThresholdEnabled = isEnabled;
		OnPropertyChanged(nameof(Volume24hThresholdEnabled));
		ThresholdEnabledFlagChange(isEnabled, ref volume24hThreshold, nameof(Volume24hThreshold));
	}

	/// <summary>
	/// When switched off, NatrThreshold reads configuration.NatrThreshold again.
	/// </summary>
	private void NatrThresholdEnabledFlagChange(bool isEnabled)
	{
		if (isEnabled == NatrThresholdEnabled)
		{
			return;
		}

		NatrThresholdEnabled = isEnabled;
		OnPropertyChanged(nameof(NatrThresholdEnabled));
		ThresholdEnabledFlagChange(isEnabled, ref natrThreshold, nameof(NatrThreshold));
	}

	/// <summary>
	/// Switching off sends BtcCorrelationThreshold back to configuration.BtcCorrelationThreshold.
	/// </summary>
	private void BtcCorrelationThresholdEnabledFlagChange(bool isEnabled)
	{
		if (isEnabled == BtcCorrelationThresholdEnabled)
		{
			return;
		}

		BtcCorrelationThresholdEnabled = isEnabled;
		OnPropertyChanged(nameof(BtcCorrelationThresholdEnabled));
		ThresholdEnabledFlagChange(isEnabled, ref btcCorrelationThreshold, nameof(BtcCorrelationThreshold));
	}

	private void RelativeVolumeThresholdEnabledFlagChange(bool isEnabled)
	{
		if (isEnabled == RelativeVolumeThresholdEnabled)
		{
			return;
		}

		RelativeVolumeThresholdEnabled = isEnabled;
		OnPropertyChanged(nameof(RelativeVolumeThresholdEnabled));
		ThresholdEnabledFlagChange(isEnabled, ref relativeVolumeThreshold, nameof(RelativeVolumeThreshold));
	}

	/// <summary>
	/// Switching off makes MinChangePercent1h read configuration.MinChangePercent1h.
	/// </summary>
	private void MinChangePercent1hEnabledFlagChange(bool isEnabled)
	{
		if (isEnabled == MinChangePercent1hEnabled)
		{
			return;
		}

		MinChangePercent1hEnabled = isEnabled;
		OnPropertyChanged(nameof(MinChangePercent1hEnabled));
		ThresholdEnabledFlagChange(isEnabled, ref minChangePercent1h, nameof(MinChangePercent1h));
	}

	private void MinChangePercent4hEnabledFlagChange(bool isEnabled)
	{
		if (isEnabled == MinChangePercent4hEnabled)
		{
			return;
		}

		MinChangePercent4hEnabled = isEnabled;
		OnPropertyChanged(nameof(MinChangePercent4hEnabled));
		ThresholdEnabledFlagChange(isEnabled, ref minChangePercent4h, nameof(MinChangePercent4h));
	}

	private void MinChangePercent24hEnabledFlagChange(bool isEnabled)
	{
		if (isEnabled == MinChangePercent24hEnabled)
		{
			return;
		}

		MinChangePercent24hEnabled = isEnabled;
		OnPropertyChanged(nameof(MinChangePercent24hEnabled));
		ThresholdEnabledFlagChange(isEnabled, ref minChangePercent24h, nameof(MinChangePercent24h));
	}

	private void VolatilityThresholdEnabledFlagChange(bool isEnabled)
	{
		if (isEnabled == VolatilityThresholdEnabled)
		{
			return;
		}

		VolatilityThresholdEnabled = isEnabled;
		OnPropertyChanged(nameof(VolatilityThresholdEnabled));
		ThresholdEnabledFlagChange(isEnabled, ref volatilityThreshold, nameof(VolatilityThreshold));
	}

	/// <summary>
	/// Switching off returns VolatilityExpandThreshold, and so its percent view, to the
	/// configuration default.
	/// </summary>
	private void VolatilityExpandThresholdEnabledFlagChange(bool isEnabled)
	{
		if (isEnabled == VolatilityExpandThresholdEnabled)
		{
			return;
		}

		VolatilityExpandThresholdEnabled = isEnabled;
		OnPropertyChanged(nameof(VolatilityExpandThresholdEnabled));
		ThresholdEnabledFlagChange(isEnabled, ref volatilityExpandThreshold, nameof(VolatilityExpandThreshold));
	}

	private void ImpulsePercentThresholdEnabledFlagChange(bool isEnabled)
	{
		if (isEnabled == ImpulsePercentThresholdEnabled)
		{
			return;
		}

		ImpulsePercentThresholdEnabled = isEnabled;
		OnPropertyChanged(nameof(ImpulsePercentThresholdEnabled));
		ThresholdEnabledFlagChange(isEnabled, ref impulsePercentThreshold, nameof(ImpulsePercentThreshold));
	}

	/// <summary>
	/// Switching off sends Trades5mThreshold back to ScreenerMetricsUtils.DefaultTrades5mThreshold.
	/// </summary>
	private void Trades5mThresholdEnabledFlagChange(bool isEnabled)
	{
		if (isEnabled == Trades5mThresholdEnabled)
		{
			return;
		}

		Trades5mThresholdEnabled = isEnabled;
		OnPropertyChanged(nameof(Trades5mThresholdEnabled));
		ThresholdEnabledFlagChange(isEnabled, ref trades5mThreshold, nameof(Trades5mThreshold));
	}

	private void Trades1hThresholdEnabledFlagChange(bool isEnabled)
	{
		if (isEnabled == Trades1hThresholdEnabled)
		{
			return;
		}

		Trades1hThresholdEnabled = isEnabled;
		OnPropertyChanged(nameof(Trades1hThresholdEnabled));
		ThresholdEnabledFlagChange(isEnabled, ref trades1hThreshold, nameof(Trades1hThreshold));
	}

	private void Trades4hThresholdEnabledFlagChange(bool isEnabled)
	{
		if (isEnabled == Trades4hThresholdEnabled)
		{
			return;
		}

		Trades4hThresholdEnabled = isEnabled;
		OnPropertyChanged(nameof(Trades4hThresholdEnabled));
		ThresholdEnabledFlagChange(isEnabled, ref trades4hThreshold, nameof(Trades4hThreshold));
	}

	private void Trades24hThresholdEnabledFlagChange(bool isEnabled)
	{
		if (isEnabled == Trades24hThresholdEnabled)
		{
			return;
		}

		Trades24hThresholdEnabled = isEnabled;
		OnPropertyChanged(nameof(Trades24hThresholdEnabled));
		ThresholdEnabledFlagChange(isEnabled, ref trades24hThreshold, nameof(Trades24hThreshold));
	}

	/// <summary>
	/// Switching off returns VolumeExpandThreshold to
	/// ScreenerMetricsUtils.DefaultVolumeExpandThreshold.
	/// </summary>
	private void VolumeExpandThresholdEnabledFlagChange(bool isEnabled)
	{
		if (isEnabled == VolumeExpandThresholdEnabled)
		{
			return;
		}

		VolumeExpandThresholdEnabled = isEnabled;
		OnPropertyChanged(nameof(VolumeExpandThresholdEnabled));
		ThresholdEnabledFlagChange(isEnabled, ref volumeExpandThreshold, nameof(VolumeExpandThreshold));
	}

	/// <summary>
	/// Switching off sends FundingThreshold back to ScreenerMetricsUtils.DefaultFundingThreshold.
	/// This handler is the last entry in the handler map.
	/// </summary>
	private void FundingThresholdEnabledFlagChange(bool isEnabled)
	{
		if (isEnabled == FundingThresholdEnabled)
		{
			return;
		}

		FundingThresholdEnabled = isEnabled;
		OnPropertyChanged(nameof(FundingThresholdEnabled));
		ThresholdEnabledFlagChange(isEnabled, ref fundingThreshold, nameof(FundingThreshold));
	}
}
