/*
 * Tests WatchlistManager against Binance markets of StandInExchange. The cases cover banning a
 * displayed pair and closing its price stream, moving a pair between saved groups, and rebuilding
 * displayed pairs when a view returns to a watchlist. They also cover feeding server filter
 * matches, keeping banned or duplicate pairs out of the display, and adding markets through
 * SwapAdders. Most tests build the manager with Manager, which wires the configuration's private
 * group and generic settings, a PriceUpdater and a filters service, and they record the view's
 * refreshes in AddedPairs. Work that finishes after a manager call returns is awaited by polling a
 * condition every 10 ms, up to a limit.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using CryptoExchange.Net.StandIn;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Watchlist;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Enums.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist.Socket;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Watchlist;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;
using JalbeDex.Tests.MarketData;
using Xunit;
using Pair = JalbeDex.ApplicationCore.Primitives.Models.Chart.CurrencyPair;

namespace JalbeDex.Tests.Watchlist;

/// <summary>WatchlistManager's own jobs over the stand-in exchange: banning a shown pair, moving a pair between groups and adding markets.</summary>
public class WatchlistManagerTests
{
    /// <summary>
    /// Builds the paywall access coordinator over an inert IPaywall; the same delegate is passed to
    /// every WatchlistModel and manager in these tests.
    /// </summary>
    private static readonly CreatePaywallAccessCoordinator CreateCoordinator =
        (aware, gate) => new PaywallAccessCoordinator(Inert<IPaywall>.Create(), aware, gate);

    [Fact]
    public async Task A_banned_pair_leaves_the_shown_pairs_and_its_price_stream_closes()
    {
        // The instrument is added before exchange info is loaded, so BANUSDT is among the Binance
        // spot pairs it returns.
        StandInExchange.Get("Binance").Market("Spot")
            .AddInstrument(new StandInInstrument { Symbol = "BANUSDT", BaseAsset = "BAN", QuoteAsset = "USDT" });
        var ecc = MarketDataHost.Ecc();
        var exchangeInfo = await MarketDataHost.ExchangeInfoAsync(ecc);
        var pair = exchangeInfo.GetCurrencyPair("BANUSDT", CommonExchangeType.Binance, MarketType.Spot)!;
        // The PriceUpdater is kept in a variable so the test can ask it whether the pair still has
        // a price subscription.
        var priceUpdater = new PriceUpdater(exchangeInfo, Inert<IHandlingNotificationManager>.Create(), new WatchlistNotifier(), ecc);
        var generic = new WatchlistGenericConfiguration { TimerIntervalSeconds = 0 };
        var configuration = MarketDataHost.Configuration();
        // The same generic settings object is written into the configuration's private field and
        // also handed to the WatchlistModel.
        Set(configuration, "_watchlistGenericConfiguration", generic);
        // The filters service is created without running its constructor.
        var manager = new WatchlistManager(configuration, new WatchlistNotifier(),
            (WatchlistFiltersService)RuntimeHelpers.GetUninitializedObject(typeof(WatchlistFiltersService)),
            CreateCoordinator, priceUpdater, Inert<IHandlingNotificationManager>.Create(), exchangeInfo, MarketDataHost.Availability(ecc));
        var watchlist = new WatchlistModel(generic, WatchlistFilteringMode.Disabled, null, CreateCoordinator)
        {
            Title = "w", EnabledExchangeAndMarketTypeKeys = [], FilteringExchangeAndMarketTypeKeys = []
        };
        watchlist.DisplayedCurrencyPairs.Add(pair);
        // A manual price update with no delay opens the price subscription that banning must
        // close, and the assertion after it confirms that starting state.
        await priceUpdater.PerformDelayedManualPriceUpdate(watchlist, 0);
        Assert.True(priceUpdater.HasActivePriceSubscription(pair));

        manager.BanCurrencyPair(watchlist, null!, pair);
        // The subscription closes after BanCurrencyPair returns, so the test polls up to 200 times
        // at 10 ms, about two seconds, and stops as soon as it is gone.
        for (var i = 0; i < 200 && priceUpdater.HasActivePriceSubscription(pair); i++)
            await Task.Delay(10);

        Assert.Contains(pair, watchlist.BannedCurrencyPairs);
        Assert.DoesNotContain(pair, watchlist.DisplayedCurrencyPairs);
        Assert.False(priceUpdater.HasActivePriceSubscription(pair));
    }

    [Fact]
    public async Task A_pair_added_to_a_group_leaves_the_group_it_was_in()
    {
        // Only the group list of this configuration is set. Both groups point at this same
        // configuration, which gives the move a way to reach the group the pair is in.
        var groupsConfiguration = (WatchlistModelsConfiguration)RuntimeHelpers.GetUninitializedObject(typeof(WatchlistModelsConfiguration));
        var first = new WatchlistGroupModel { Type = WatchlistGroupType.Group1, Watchlist = groupsConfiguration };
        var second = new WatchlistGroupModel { Type = WatchlistGroupType.Group2, Watchlist = groupsConfiguration };
        Set(groupsConfiguration, "_watchlistGroupModels", new EnhancedObservableCollection<WatchlistGroupModel>([first, second]));
        var pair = new JalbeDex.ApplicationCore.Primitives.Models.Chart.CurrencyPair
        {
            Symbol = "GRPUSDT", BaseAsset = "GRP", QuoteAsset = "USDT", ExchangeType = CommonExchangeType.Binance, MarketType = MarketType.Spot,
            Status = JalbeDex.ApplicationCore.Primitives.Enums.Trade.CommonSymbolStatus.Trading
        };
        first.Add(pair);
        // The manager is built without its constructor; moving a pair between groups relies on
        // none of its dependencies.
        var manager = (WatchlistManager)RuntimeHelpers.GetUninitializedObject(typeof(WatchlistManager));

        await manager.AddCurrencyPairToGroup(pair, second);

        Assert.Empty(first.CurrencyPairs);
        Assert.Contains(pair, second.CurrencyPairs);
        Assert.Equal(WatchlistGroupType.Group2, pair.WatchlistGroup);
    }

    [Fact]
    public async Task A_view_that_comes_back_to_a_watchlist_shows_its_pairs_again()
    {
        var ecc = MarketDataHost.Ecc();
        var (manager, _, generic) = Manager(ecc, await MarketDataHost.ExchangeInfoAsync(ecc));
        // Each watchlist gets one static pair named by the symbol, with the first three letters as
        // its base asset, so AAAUSDT gives AAA.
        WatchlistModel Watchlist(string symbol) => new(generic, WatchlistFilteringMode.Disabled, null, CreateCoordinator)
        {
            Title = symbol, EnabledExchangeAndMarketTypeKeys = [], FilteringExchangeAndMarketTypeKeys = [],
            StaticCurrencyPairs = [new() { Symbol = symbol, BaseAsset = symbol[..3], QuoteAsset = "USDT", ExchangeType = CommonExchangeType.Binance,
                MarketType = MarketType.Spot, Status = CommonSymbolStatus.Trading }]
        };
        WatchlistModel first = Watchlist("AAAUSDT"), second = Watchlist("BBBUSDT");
        // Only the first watchlist starts with its pairs displayed.
        first.DisplayedCurrencyPairs.AddRange(first.StaticCurrencyPairs);
        var view = new AddedPairs();

        // The view shows the first watchlist, switches to the second, then returns to the first.
        // After each call the loop waits, for up to about two seconds, until the view has recorded
        // one more Added refresh.
        foreach (var (shown, previous) in new[] { (first, (WatchlistModel?)null), (second, first), (first, second) })
        {
            var before = view.Added.Count;
            await manager.BeginUpdatingWatchlistIfNeeded(shown, previous, view);
            for (var i = 0; i < 200 && view.Added.Count == before; i++)
                await Task.Delay(10);
        }

        // The last Added refresh must list the first watchlist's static pair again, so coming back
        // rebuilds its pairs instead of skipping them.
        Assert.Equal(first.StaticCurrencyPairs, view.Added[^1]);
    }

    [Fact]
    public async Task A_pair_the_server_filter_matches_reaches_the_view_of_a_filtering_watchlist()
    {
        // FLTUSDT is added to the Binance spot market, and the manager's filters service is
        // returned so the test can feed its filtered book.
        var (manager, filters, generic, pair) = await ManagerWith("Spot", "FLT", MarketType.Spot);
        var watchlist = new WatchlistModel(generic, WatchlistFilteringMode.Active, null, CreateCoordinator)
        {
            Title = "f", EnabledExchangeAndMarketTypeKeys = [], FilteringExchangeAndMarketTypeKeys = [], PriceThresholdEnabled = true
        };
        // Called after PriceThresholdEnabled is set, so the watchlist's enabled filters are synced
        // with that setting.
        watchlist.SyncEnabledFilters();
        var view = new AddedPairs();

        await manager.BeginUpdatingWatchlistIfNeeded(watchlist, null, view);
        // Polls until the filters service has taken this watchlist and the watchlist is no longer
        // filtering, so the update below reaches a book that is ready.
        for (var i = 0; i < 200 && (filters.WatchlistModel != watchlist || watchlist.IsFiltering); i++)
            await Task.Delay(10);
        // One socket message for FLTUSDT at a candle price of 10 is mapped to the pair and passed
        // to the filtered book.
        await filters.WatchlistFilteredBook.ProcessWatchlistUpdate(
            [new MappedWatchlistSocketInternalMessage(pair, new WatchlistSocketInternalMessage { Symbol = "FLTUSDT", LatestCandlePrice = 10 })]);

        Assert.Contains(pair, watchlist.DisplayedCurrencyPairs);
        Assert.Contains(pair, view.Added[^1]);
        Assert.Contains(pair, view.Filtered[^1]);
        Assert.True(view.Sorted);
    }

    [Theory]
    [InlineData(WatchlistFilteringMode.Combined)]
    [InlineData(WatchlistFilteringMode.Active)]
    public async Task A_banned_pair_the_filter_matched_stays_hidden_when_the_shown_pairs_are_rebuilt(WatchlistFilteringMode mode)
    {
        var ecc = MarketDataHost.Ecc();
        var (manager, _, generic) = Manager(ecc, await MarketDataHost.ExchangeInfoAsync(ecc));
        Pair Pair(string symbol) => new() { Symbol = symbol, BaseAsset = symbol[..3], QuoteAsset = "USDT", ExchangeType = CommonExchangeType.Binance,
            MarketType = MarketType.Spot, Status = CommonSymbolStatus.Trading };
        Pair banned = Pair("BNDUSDT"), matched = Pair("MTCUSDT");
        var watchlist = new WatchlistModel(generic, mode, null, CreateCoordinator)
        {
            Title = "b", EnabledExchangeAndMarketTypeKeys = [], FilteringExchangeAndMarketTypeKeys = [], BannedCurrencyPairs = [banned]
        };
        // Both pairs come in as filter matches, but BNDUSDT is also in the banned list.
        watchlist.FilteredCurrencyPairs.AddRange([banned, matched]);
        var view = new AddedPairs();

        await manager.BeginUpdatingWatchlistIfNeeded(watchlist, null, view);
        // Waits for the first Added refresh, which shows the displayed pairs have been rebuilt.
        for (var i = 0; i < 200 && view.Added.Count == 0; i++)
            await Task.Delay(10);

        Assert.Contains(matched, watchlist.DisplayedCurrencyPairs);
        Assert.DoesNotContain(banned, watchlist.DisplayedCurrencyPairs);
    }

    [Fact]
    public void An_unbanned_pair_the_filter_matched_is_shown_again_in_combined_mode()
    {
        var pair = new Pair { Symbol = "UNBUSDT", BaseAsset = "UNB", QuoteAsset = "USDT", ExchangeType = CommonExchangeType.Binance,
            MarketType = MarketType.Spot, Status = CommonSymbolStatus.Trading };
        var watchlist = new WatchlistModel(new WatchlistGenericConfiguration(), WatchlistFilteringMode.Combined, null, CreateCoordinator)
        {
            Title = "u", EnabledExchangeAndMarketTypeKeys = [], FilteringExchangeAndMarketTypeKeys = [], BannedCurrencyPairs = [pair]
        };
        watchlist.FilteredCurrencyPairs.Add(pair);
        // The private method takes four arguments: the watchlist, the pair and two passed as null.
        // Reflection writes any out or ref values back into this array, which is how args[3] is
        // read after the call.
        var args = new object?[] { watchlist, pair, null, null };

        // The call runs on a manager built without its constructor, since the sync needs no
        // manager state.
        typeof(WatchlistManager).GetMethod("_syncCurrencyPairAfterUnban", BindingFlags.Instance | BindingFlags.NonPublic)!
            .Invoke(RuntimeHelpers.GetUninitializedObject(typeof(WatchlistManager)), args);

        Assert.Contains(pair, watchlist.DisplayedCurrencyPairs);
        Assert.True((bool)args[3]!);
    }

    /// <summary>
    /// Cases: a grouped pair that is static with filtering disabled, static in Combined mode, and
    /// filtered in Combined mode, so in each case it reaches the display from two sources.
    /// </summary>
    [Theory]
    [InlineData(WatchlistFilteringMode.Disabled, true)]
    [InlineData(WatchlistFilteringMode.Combined, true)]
    [InlineData(WatchlistFilteringMode.Combined, false)]
    public async Task A_grouped_pair_that_is_also_static_or_filtered_is_shown_once(WatchlistFilteringMode mode, bool isStatic)
    {
        var pair = new Pair { Symbol = "GRSUSDT", BaseAsset = "GRS", QuoteAsset = "USDT", ExchangeType = CommonExchangeType.Binance,
            MarketType = MarketType.Spot, Status = CommonSymbolStatus.Trading };
        // The group is handed to Manager as a saved group, so the pair is grouped as well as
        // static or filtered.
        var group = new WatchlistGroupModel { Type = WatchlistGroupType.Group1 };
        group.Add(pair);
        var ecc = MarketDataHost.Ecc();
        var (manager, _, generic) = Manager(ecc, await MarketDataHost.ExchangeInfoAsync(ecc), group);
        var watchlist = new WatchlistModel(generic, mode, null, CreateCoordinator)
        {
            Title = "g", EnabledExchangeAndMarketTypeKeys = [], FilteringExchangeAndMarketTypeKeys = [], StaticCurrencyPairs = isStatic ? [pair] : []
        };
        if (!isStatic)
            watchlist.FilteredCurrencyPairs.Add(pair);
        var view = new AddedPairs();

        await manager.BeginUpdatingWatchlistIfNeeded(watchlist, null, view);
        for (var i = 0; i < 200 && view.Added.Count == 0; i++)
            await Task.Delay(10);

        // Assert.Single with the pair checks that it appears exactly once, not once per source.
        Assert.Single(watchlist.DisplayedCurrencyPairs, pair);
    }

    [Fact]
    public async Task Markets_added_to_a_watchlist_fill_its_shown_pairs_and_its_view_hears_of_them()
    {
        // ADDUSDT is added to the UsdFutures market, so exchange info lists it as a Binance
        // futures pair.
        var (manager, _, generic, pair) = await ManagerWith("UsdFutures", "ADD", MarketType.Futures);
        var watchlist = new WatchlistModel(generic, WatchlistFilteringMode.Disabled, null, CreateCoordinator)
        {
            Title = "m", EnabledExchangeAndMarketTypeKeys = [], FilteringExchangeAndMarketTypeKeys = []
        };
        var view = new AddedPairs();
        await manager.BeginUpdatingWatchlistIfNeeded(watchlist, null, view);
        // Waits up to 1000 rounds of 10 ms, about ten seconds, for the first Added refresh before
        // the markets are swapped in.
        for (var i = 0; i < 1000 && view.Added.Count == 0; i++)
            await Task.Delay(10);

        // SwapAdders gives the watchlist an adder for Binance futures, the market that holds
        // ADDUSDT.
        await manager.SwapAdders(watchlist, [new(CommonExchangeType.Binance, MarketType.Futures)]);

        Assert.Contains(pair, watchlist.DisplayedCurrencyPairs);
        Assert.Contains(pair, view.Added[^1]);
    }

    /// <summary>The manager (see <see cref="Manager"/>) with a Binance pair of the asset fed to the stand-in exchange's market.</summary>
    private static async Task<(WatchlistManager Manager, WatchlistFiltersService Filters, WatchlistGenericConfiguration Generic, Pair Pair)>
        ManagerWith(string market, string asset, MarketType marketType)
    {
        // The instrument must be added before exchange info is loaded on the lines below.
        StandInExchange.Get("Binance").Market(market)
            .AddInstrument(new StandInInstrument { Symbol = asset + "USDT", BaseAsset = asset, QuoteAsset = "USDT" });
        var ecc = MarketDataHost.Ecc();
        var exchangeInfo = await MarketDataHost.ExchangeInfoAsync(ecc);
        var (manager, filters, generic) = Manager(ecc, exchangeInfo);
        // The pair is looked up by asset plus USDT, so the asset ADD gives ADDUSDT.
        return (manager, filters, generic, exchangeInfo.GetCurrencyPair(asset + "USDT", CommonExchangeType.Binance, marketType)!);
    }

    /// <summary>The manager as the program builds it, over a filters service of its own and the given saved groups.</summary>
    private static (WatchlistManager Manager, WatchlistFiltersService Filters, WatchlistGenericConfiguration Generic) Manager(
        ECC ecc, ExchangeInfoService exchangeInfo, params WatchlistGroupModel[] groupModels)
    {
        var generic = new WatchlistGenericConfiguration { TimerIntervalSeconds = 0 };
        var configuration = MarketDataHost.Configuration();
        // The models configuration is created without its constructor and given only its group
        // list, filled from groupModels, which is empty when none are passed.
        var groups = (WatchlistModelsConfiguration)RuntimeHelpers.GetUninitializedObject(typeof(WatchlistModelsConfiguration));
        Set(groups, "_watchlistGroupModels", new EnhancedObservableCollection<WatchlistGroupModel>(groupModels));
        Set(configuration, "_watchlistModelsConfiguration", groups);
        Set(configuration, "_watchlistGenericConfiguration", generic);
        // One PriceUpdater is shared by the filters service and the manager.
        var priceUpdater = new PriceUpdater(exchangeInfo, Inert<IHandlingNotificationManager>.Create(), new WatchlistNotifier(), ecc);
        var filters = Filters(configuration, exchangeInfo, priceUpdater);
        // The filters service and the generic settings are returned with the manager, so tests can
        // drive the filter book and build watchlists on the same settings.
        return (new WatchlistManager(configuration, new WatchlistNotifier(), filters, CreateCoordinator,
            priceUpdater, Inert<IHandlingNotificationManager>.Create(), exchangeInfo, MarketDataHost.Availability(ecc)), filters, generic);
    }

    /// <summary>The filters service over the paywall stand-in, which answers unpaid, so no socket is opened.</summary>
    private static WatchlistFiltersService Filters(AppConfiguration configuration, ExchangeInfoService exchangeInfo, PriceUpdater priceUpdater)
        => new(configuration, exchangeInfo,
            (JalbeDexSharedWebsocketContainer)RuntimeHelpers.GetUninitializedObject(typeof(JalbeDexSharedWebsocketContainer)),
            null!, Inert<IHandlingNotificationManager>.Create(), CreateCoordinator,
            Inert<IFundingService>.Create(), new WatchlistNotifier(), priceUpdater);

    /// <summary>A watchlist view that keeps the pairs each refresh adds, the filtered pairs it is given and whether it sorted.</summary>
    private sealed class AddedPairs : IWatchlistRefreshService
    {
        /// <summary>
        /// Each Added refresh is kept as its own list, so Added[^1] is the latest one.
        /// </summary>
        public List<IReadOnlyList<Pair>> Added { get; } = [];
        public List<IReadOnlyList<Pair>> Filtered { get; } = [];
        public bool Sorted { get; private set; }
        public void Refresh(IReadOnlyList<Pair> currencyPairs, CollectionEventType eventType)
        {
            // Refreshes of other event types are ignored, since the tests check only additions.
            if (eventType == CollectionEventType.Added)
                Added.Add(currencyPairs);
        }
        public void RefreshFiltered(IReadOnlyList<Pair> currencyPairs) => Filtered.Add(currencyPairs);
        public void RefreshColumns(IReadOnlyList<WatchlistColumn> watchlistColumns) { }
        public void RefreshSearchFilter(string searchFilter) { }
        public void Sort(Comparison<Pair> comparison, WatchlistColumn watchlistColumn, SpreadsheetSortMode sortMode) { }
        /// <summary>
        /// Only the parameterless Sort is recorded; the other view members do nothing.
        /// </summary>
        public void Sort() => Sorted = true;
        public void SortByFlag(bool enabled) { }
        public void ApplyLocalizationChanged() { }
        /// <summary>
        /// This view has no selection, so both selection queries return null.
        /// </summary>
        public Pair GetSelectedCurrencyPair() => null!;
        public Pair? ForceSelectedCurrencyPair() => null;
        public void SubscribeToDataUpdate(Func<(WatchlistModel WatchlistModel, IReadOnlyList<Pair> Added, IReadOnlyList<Pair> Removed), Task> handler) { }
        public void UnsubscribeToDataUpdate(Func<(WatchlistModel WatchlistModel, IReadOnlyList<Pair> Added, IReadOnlyList<Pair> Removed), Task> handler) { }
    }

    /// <summary>
    /// Looks up the field on the target's runtime type, so it finds private fields declared on that
    /// type but not on a base class.
    /// </summary>
    private static void Set(object target, string field, object value)
        => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(target, value);
}
