/*
 * Manages the workspace tabs of one window: the open and favourite tabs, the active tab, and
 * saving and restoring them from the application state. Tabs are built through the
 * _createWorkspaceTabItemViewModel delegate, and each tab added to WorkspaceTabs gets this manager
 * as Parent through the collection-changed handler. Load picks the window's save model by guid and
 * rebuilds tabs from saved tab models whose ParentGuid matches it; Save writes the window and each
 * tab back. CloneWorkspace and CreateSetOfAllExchangesByPair fill new tabs with documents, hand
 * layout work to DockManagerService and add the tab through Executor.UseMainThread.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Extensions;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Enums.Application;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.SessionState;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.Presentation.Commands;
using JalbeDex.Presentation.ViewModels.Main;
using JalbeDex.Presentation.ViewModels.Main.Widgets;
using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using System.Threading.Tasks;
using System.Collections.Generic;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;

namespace JalbeDex.Presentation.ViewModels.Base;

public class WorkspaceManagerViewModel : ViewModelBase, ISavableViewModel
{
    private readonly AppConfiguration _appConfiguration;
    private readonly IHandlingNotificationManager _notificationManager;
    private ITabViewModel _activeWorkspaceTab;
    private readonly ExchangeInfoService _exchangeInfoService;

    /// <summary>
    /// Takes this manager and a tab guid. It is not assigned in this class, so it must be set
    /// before CreateWorkspaceTabItemVM or ReloadAllWorkspaceTabsFromState runs, because invoking a
    /// null delegate throws.
    /// </summary>
    protected CreateSavableChildViewModel<WorkspaceTabViewModel, WorkspaceManagerViewModel>
        _createWorkspaceTabItemViewModel;

    public AppConfiguration AppConfiguration => _appConfiguration;

    public SessionStatusViewModel SessionStatusViewModel { get; }

    public IDockManagerService DockManagerService { get; }

    public WindowSaveModel WindowSaveModel { get; set; }

    public TabUtils.MainInterTabClient MainInterTabClient { get; set; }

    public ITabViewModel ActiveWorkspaceTab
    {
        get => GetProperty(ref _activeWorkspaceTab);
        set => SetProperty(ref _activeWorkspaceTab, value);
    }

    public ObservableCollection<ITabViewModel> WorkspaceTabs { get; set; } = new();
    public ObservableCollection<ITabViewModel> FavoriteTabs { get; set; } = new();

    /// <summary>
    /// Makes the favourite given as the parameter the active tab.
    /// </summary>
    public System.Windows.Input.ICommand OpenFavoriteTabCommand { get; }

    public WorkspaceManagerViewModel(
        AppConfiguration appConfiguration,
        IHandlingNotificationManager notificationManager,
        SessionStatusViewModel sessionStatusViewModel,
        IDockManagerService dockManagerService,
        ExchangeInfoService exchangeInfoService)
    {
        _appConfiguration = appConfiguration;
        _notificationManager = notificationManager;
        SessionStatusViewModel = sessionStatusViewModel;
        DockManagerService = dockManagerService;
        _exchangeInfoService = exchangeInfoService;
        // The parameter is cast directly, so a non-null argument that is not an ITabViewModel
        // throws InvalidCastException.
        OpenFavoriteTabCommand = new RelayCommand(tab => ActiveWorkspaceTab = (ITabViewModel)tab);

        // Removed again in Dispose.
        WorkspaceTabs.CollectionChanged += WorkspaceTabsOnCollectionChanged;
    }

    private void WorkspaceTabsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Only Add events carrying items are handled. Remove, Reset and Replace leave Parent
        // unchanged, so a tab placed by index assignment is not given this parent.
        if (e is not { Action: NotifyCollectionChangedAction.Add, NewItems: not null })
        {
            return;
        }

        foreach (var newTab in e.NewItems.OfType<ITabViewModel>())
        {
            newTab.Parent = this;
        }
    }

    /// <summary>
    /// Disposes each tab but leaves it in WorkspaceTabs and FavoriteTabs.
    /// </summary>
    protected void DisposeWorkspaceTabs()
    {
        foreach (var workspaceTab in WorkspaceTabs)
        {
            workspaceTab.Dispose();
        }
    }

    public Func<WorkspaceTabViewModel> Factory { get; protected set; }

    /// <summary>
    /// Each call uses a fresh random guid, unlike ReloadAllWorkspaceTabsFromState, which reuses
    /// saved guids.
    /// </summary>
    protected WorkspaceTabViewModel CreateWorkspaceTabItemVM()
        => _createWorkspaceTabItemViewModel(this, Guid.NewGuid());

    public void DeleteWorkspace(WorkspaceTabViewModel workspaceTabViewModel)
    {
        // The tab is disposed before removal. Remove on a collection that lacks it returns false,
        // so a tab that is not a favourite is handled the same way.
        workspaceTabViewModel.Dispose();
        WorkspaceTabs.Remove(workspaceTabViewModel);
        FavoriteTabs.Remove(workspaceTabViewModel);
    }

    public void MakeWorkspaceFavorite(WorkspaceTabViewModel workspaceTabViewModel)
    {
        // The Contains check keeps a tab from being listed twice.
        if (!FavoriteTabs.Contains(workspaceTabViewModel))
            FavoriteTabs.Add(workspaceTabViewModel);
    }

    /// <summary>
    /// Tries three things in order: the active tab if it is a WorkspaceTabViewModel, then the first
    /// such tab in WorkspaceTabs (made active), then a newly created tab. The new tab is named
    /// "Workspace" if it has no name, then added and made active.
    /// </summary>
    public WorkspaceTabViewModel GetOrCreateActiveWorkspaceTabForIntegration()
    {
        if (ActiveWorkspaceTab is WorkspaceTabViewModel active)
        {
            return active;
        }

        var first = WorkspaceTabs.OfType<WorkspaceTabViewModel>().FirstOrDefault();
        if (first != null)
        {
            ActiveWorkspaceTab = first;
            return first;
        }

        var newTab = CreateWorkspaceTabItemVM();
        if (string.IsNullOrWhiteSpace(newTab.Name))
        {
            newTab.Name = "Workspace";
        }

        WorkspaceTabs.Add(newTab);
        ActiveWorkspaceTab = newTab;
        return newTab;
    }

    /// <summary>
    /// Builds a matching document or tool in a new tab for each source document and tool, recording
    /// old-to-new guid pairs for CloneLayout. For example, a tab named "Main" produces "Main Copy".
    /// </summary>
    public void CloneWorkspace(WorkspaceTabViewModel workspaceTabViewModel)
    {
        var newTab = CreateWorkspaceTabItemVM();
        newTab.Name = workspaceTabViewModel.Name + " Copy";
        var guidMap = new Dictionary<Guid, Guid>();

        foreach (var document in workspaceTabViewModel.InternalDocuments)
        {
            var clone = newTab.CreateNewDocument(document.TabContentType);
            if (clone.IsExchangeLockable)
            {
                // Uses the clone's own locked-exchange entry that names the same exchange as the
                // source; if none matches, the clone keeps what CreateNewDocument gave it.
                var matchingExchange = clone.LockedExchanges
                    .FirstOrDefault(m => m.LockedExchange == document.LockedExchange.LockedExchange);

                if (matchingExchange != null)
                {
                    clone.LockedExchange = matchingExchange;
                }
            }

            if (clone.CurrentContentViewModel is InstrumentViewModelBase instrumentViewModelBase
                && document.CurrentContentViewModel is InstrumentViewModelBase instrumentViewModelBaseDocument)
            {
                // Only the currency pair and, for charts, the selected interval are copied from
                // the source content.
                instrumentViewModelBase.SetCurrencyPair(instrumentViewModelBaseDocument.SelectedCurrencyPair);
                if (clone.CurrentContentViewModel is ChartViewModel chartViewModel1
                    && document.CurrentContentViewModel is ChartViewModel chartViewModel2)
                {
                    chartViewModel1.SelectedInterval = chartViewModel2.SelectedInterval;
                }
            }

            if (clone.IsLinkable)
            {
                // Only linkable clones take the source's linked model.
                clone.LinkedModel = document.LinkedModel;
            }

            // The map lets CloneLayout pair each source document or tool with its copy.
            guidMap[document.Guid] = clone.Guid;
        }

        foreach (var internalTool in workspaceTabViewModel.InternalTools)
        {
            var clonedTool = newTab.CreateNewTool(internalTool.TabContentType);
            guidMap[internalTool.Guid] = clonedTool.Guid;
        }

        // Runs after every document and tool exists, so the map is complete when the layout is
        // cloned.
        DockManagerService.CloneLayout(workspaceTabViewModel.Guid, newTab.Guid, guidMap);

        // The add goes through Executor.UseMainThread, like the add in
        // CreateSetOfAllExchangesByPair, and raises the handler that sets Parent.
        Executor.UseMainThread(() =>
        {
            WorkspaceTabs.Add(newTab);
        });
    }

    /// <summary>
    /// Creates workspace tab with charts and order book for provided pairs.
    /// </summary>
    public void CreateSetOfAllExchangesByPair(
        string title,
        List<(CurrencyPair CurrencyPair, bool HasLinkedSpot)> currencyPairs,
        LinkedModel? linkedModel = null)
    {
        var workspaceConfig = _appConfiguration.WorkspaceGenericConfiguration;
        var allowedKeys = workspaceConfig.AllowedAggregatedExchangeMarketTypes;
        var filtered = new List<(CurrencyPair CurrencyPair, bool HasLinkedSpot)>();
        foreach (var (currencyPair, hasLinkedSpot) in currencyPairs)
        {
            var exchangeType = currencyPair.ExchangeType;
            var allowsSpot = allowedKeys.Contains(new ExchangeAndMarketTypeKey(exchangeType, MarketType.Spot));
            var allowsFutures = allowedKeys.Contains(new ExchangeAndMarketTypeKey(exchangeType, MarketType.Futures));

            // A pair with a linked spot keeps its flag only if both Spot and Futures are allowed.
            // With only Spot it stays but loses the flag. With only Futures it is swapped for that
            // exchange's Futures pair with the same display symbol, if one is found. With neither
            // it is dropped.
            if (hasLinkedSpot)
            {
                if (allowsSpot && allowsFutures)
                {
                    filtered.Add((currencyPair, hasLinkedSpot));
                }
                else if (allowsSpot)
                {
                    filtered.Add((currencyPair, false));
                }
                else if (allowsFutures)
                {
                    var futuresPair = _exchangeInfoService.GetCurrencyPairByDisplaySymbol(
                        currencyPair.DisplaySymbol,
                        exchangeType,
                        MarketType.Futures);
                    if (futuresPair != null)
                    {
                        filtered.Add((futuresPair, false));
                    }
                }
                continue;
            }

            // Pairs without a linked spot are checked against their own market type.
            var marketTypeKey = new ExchangeAndMarketTypeKey(exchangeType, currencyPair.MarketType);
            if (allowedKeys.Contains(marketTypeKey))
            {
                filtered.Add((currencyPair, hasLinkedSpot));
            }
        }

        // Ranks exchanges by configured position: the first configured exchange gets 0, the second
        // 1, and so on.
        var orderMap = new Dictionary<CommonExchangeType, int>();
        for (var i = 0; i < workspaceConfig.AggregatedSetExchangeOrder.Count; i++)
        {
            orderMap[workspaceConfig.AggregatedSetExchangeOrder[i]] = i;
        }

        // Exchanges missing from the order get int.MaxValue and sort last. List.Sort is not
        // stable, so pairs of equal rank may change their relative order.
        filtered.Sort((a, b) =>
        {
            var aIndex = orderMap.TryGetValue(a.CurrencyPair.ExchangeType, out var aValue) ? aValue : int.MaxValue;
            var bIndex = orderMap.TryGetValue(b.CurrencyPair.ExchangeType, out var bValue) ? bValue : int.MaxValue;
            return aIndex.CompareTo(bIndex);
        });

        // The parameter is reassigned so the background task below reads the filtered, sorted
        // list.
        currencyPairs = filtered;

        if (currencyPairs.Count == 0)
        {
            _notificationManager.ShowNotification(
                "Unable to create the instrument set",
                "There are no allowed exchanges",
                NotificationType.Information);
            return;
        }

        var includeChart = workspaceConfig.IsChartIncludedInAggregatedSet;
        var includeOrderBook = workspaceConfig.IsOrderBookIncludedInAggregatedSet;
        var chartPosition = workspaceConfig.ChartPosition;
        var compressionOverride = workspaceConfig.AggregatedSetOrderBookCompressionPercent;

        // At least one of chart or order book must be included; otherwise no tab is created.
        if (!includeChart && !includeOrderBook)
        {
            _notificationManager.ShowNotification(
                "Unable to create the instrument set",
                "Enable at least chart or order book for the aggregated set",
                NotificationType.Information);
            return;
        }

        // The new tab is flagged as an aggregated set so a later call with replacement enabled
        // finds and deletes it.
        var newTab = CreateWorkspaceTabItemVM();
        newTab.Name = title;
        newTab.WorkspaceTabSaveModel.IsAggregatedSet = true;
        Executor.UseMainThread(() =>
        {
            // Old aggregated-set tabs are deleted before the new tab is added, so the query cannot
            // match the new tab.
            if (workspaceConfig.ReplaceExistingAggregatedSetTab)
            {
                var existing = WorkspaceTabs
                    .OfType<WorkspaceTabViewModel>()
                    .Where(t => t.WorkspaceTabSaveModel?.IsAggregatedSet == true)
                    .ToList();
                foreach (var tab in existing)
                {
                    DeleteWorkspace(tab);
                }
            }

            WorkspaceTabs.Add(newTab);
            if (workspaceConfig.AutoSwitchToAggregatedSetTab)
            {
                ActiveWorkspaceTab = newTab;
            }
        });
        // The task is not awaited, so the method returns before the set's documents and layout
        // exist, while the tab may already be shown.
        _ = Task.Run(() =>
        {
            // Each spec's layout type is Chart for pairs that kept the linked spot flag and
            // OrderBook otherwise. All specs share the chart, order book, position and compression
            // settings read above.
            var specs = currencyPairs.Select(cp => new InstrumentSetSpec(
                cp.HasLinkedSpot ? ControlsLayoutType.Chart : ControlsLayoutType.OrderBook,
                CurrencyPair: cp.CurrencyPair,
                LinkedModel: linkedModel,
                LockedExchange: cp.CurrencyPair.ExchangeType,
                IncludeChart: includeChart,
                IncludeOrderBook: includeOrderBook,
                ChartPosition: chartPosition,
                OrderBookDynamicPrecisionOverride: compressionOverride)).ToList();
            var instrumentSets = newTab.CreateSetsOfInstrumentsBatch(specs);
            // The layout is preloaded under the new tab's guid from the sets just created.
            DockManagerService.PreloadSetsLayout(newTab.Guid, instrumentSets, includeChart);
        });
    }

    /// <summary>
    /// Must run before Save or ReloadAllWorkspaceTabsFromState, since both read
    /// ApplicationStateSaveModel. A guid with no saved window gets a new WindowSaveModel.
    /// </summary>
    public void Load(ApplicationStateSaveModel applicationStateSaveModel, Guid guid)
    {
        ApplicationStateSaveModel = applicationStateSaveModel;
        WindowSaveModel =
            ApplicationStateSaveModel.WindowSaveModels.Find(model => model.Guid == guid)
            ?? new WindowSaveModel();

        ReloadAllWorkspaceTabsFromState();
    }

    public void ReloadAllWorkspaceTabsFromState()
    {
        // ToList snapshots the tabs so the old ones are disposed, then cleared, and the active tab
        // is reset to null before rebuilding.
        foreach (var workspaceTab in WorkspaceTabs.ToList())
        {
            workspaceTab.Dispose();
        }
        WorkspaceTabs.Clear();
        ActiveWorkspaceTab = null;

        // Only tabs saved with this window's guid as ParentGuid are rebuilt, each keeping its
        // saved guid.
        var tabsForWindow = ApplicationStateSaveModel.WorkspaceTabSaveModels
            .FindAll(model => model.ParentGuid == WindowSaveModel.Guid);

        foreach (var workspaceTabSaveModel in tabsForWindow)
        {
            var workspaceTabVm =
                _createWorkspaceTabItemViewModel(this, workspaceTabSaveModel.Guid);

            WorkspaceTabs.Add(workspaceTabVm);
        }

        if (WorkspaceTabs.Count > 0)
        {
            // Try to restore the last active tab
            if (WindowSaveModel.ActiveTabGuid != null)
            {
                // If the saved active guid is not among the rebuilt tabs, the first tab is used;
                // with no tabs, ActiveWorkspaceTab stays null.
                var activeTab = WorkspaceTabs.FirstOrDefault(m => m.Guid == WindowSaveModel.ActiveTabGuid);
                if (activeTab is not null)
                {
                    ActiveWorkspaceTab = activeTab;
                    return;
                }
            }

            // fallback: first tab
            ActiveWorkspaceTab = WorkspaceTabs[0];
        }
    }

    public void Save()
    {
        // Each Save call appends one entry. ActiveTabGuid is set after the add but still reaches
        // the stored entry, because the added object is this same instance.
        ApplicationStateSaveModel.WindowSaveModels.Add(WindowSaveModel);
        WindowSaveModel.ActiveTabGuid = ActiveWorkspaceTab?.Guid;

        // Only WorkspaceTabViewModel tabs are saved. Each is stamped with the window guid as
        // ParentGuid, which is the value ReloadAllWorkspaceTabsFromState filters on.
        foreach (var workspaceTabViewModel in WorkspaceTabs.OfType<WorkspaceTabViewModel>())
        {
            workspaceTabViewModel.WorkspaceTabSaveModel.ParentGuid = WindowSaveModel.Guid;
            workspaceTabViewModel.Save();
        }
    }

    public override void Dispose()
    {
        // Only unsubscribes here; tabs are disposed separately through DisposeWorkspaceTabs or
        // DeleteWorkspace.
        WorkspaceTabs.CollectionChanged -= WorkspaceTabsOnCollectionChanged;
        base.Dispose();
    }
}
