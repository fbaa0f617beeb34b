/*
 * Manages one workspace tab and its two collections of internal tabs: documents such as charts and
 * order books, and tools such as positions, orders, screener, assets, watchlist and alerts. Every
 * creation path first adds an InternalTabSaveModel, with this workspace's guid as parent, to the
 * shared ApplicationStateSaveModel. It then calls the injected factory with only this view model
 * and the new tab's guid. The constructor runs Load to rebuild the tabs from saved state, and Save
 * writes the title back and asks each child to save. Instrument sets are laid out by
 * BuildInstrumentSetSaveModels and then given a currency pair, locked exchange, linked model and
 * market-type swap. Favorite, delete and copy are passed to the parent workspace manager.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Primitives.Enums.Application;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.State;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models.SessionState;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.SystemServices;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.ViewModels.OrderBook;
using JalbeDex.Presentation.SystemSpecific;

namespace JalbeDex.Presentation.ViewModels.Main;

/// <summary>
/// Lives in a WorkspaceManagerViewModel (Parent) and is the first argument of every factory call
/// that builds its internal tabs.
/// </summary>
public class WorkspaceTabViewModel : DynamicLocalizedViewModelBase, ITabViewModel, ISavableViewModel
{
    #region Dependency properties

    /// <summary>
    /// Factory for creating InternalTab view models.
    /// </summary>
    private readonly CreateSavableChildViewModel<InternalTabViewModel, WorkspaceTabViewModel> _createInternalTabViewModel;

    /// <summary>
    /// Model self-sufficient linking system.
    /// </summary>
    private readonly LinkingService _linkingService;

    #endregion

    #region View control properties

    /// <summary>
    /// Raised when the ActiveInternalTab property has changed.
    /// </summary>
    public event EventHandler? ActiveInternalWorkspaceChanged;

    /// <summary>
    /// Guid property for identifying the instance of the WorkspaceTabItemViewModel assigned in ctor.
    /// </summary>
    public Guid Guid { get; init; }

    /// <summary>
    /// Type of tab item (standard or linked).
    /// </summary>
    public TabTypes TabType { get; }

    /// <summary>
    /// Property for accessing the parent WorkspaceManagerViewModel.
    /// </summary>
    public WorkspaceManagerViewModel Parent { get; set; }

    /// <summary>
    /// Its StateChanged event is re-raised as a change of IsFullScreen by
    /// FullScreenManager_StateChanged.
    /// </summary>
    public IFullScreenModeManager FullScreenModeManager { get; }

    /// <summary>
    /// Computed on every read; bindings learn of changes only through the StateChanged subscription
    /// made at the end of the constructor.
    /// </summary>
    public bool IsFullScreen => FullScreenModeManager.IsFullScreen;

    #endregion

    #region Notification properties

    /// <summary>
    /// Created in the constructor and driven by LevelTriggered.
    /// </summary>
    public AnimationTriggerHelper AnimationTriggerHelper { get; }

    /// <summary>
    /// Null means no custom title was set, so the tab shows the localized default.
    /// </summary>
    private string? _name;
    /// <summary>
    /// TabItem title.
    /// </summary>
    [LocalizedProperty]
    public new string Name
    {
        get
        {
            // While _name is null the title is read from L on every access, so it follows the
            // current translation of the Workspace key.
            return _name ?? L[ApplicationCore.Localization.Enums.TranslationKey.Workspace];
        }
        set
        {
            // Assigning the localized default text is dropped, so _name keeps its previous value.
            // Load's "Name = Name" for an untitled workspace therefore leaves _name null.
            // Assigning null clears a custom title, and the getter falls back to the default.
            if (_name == value || value == L[ApplicationCore.Localization.Enums.TranslationKey.Workspace])
                return;
            _name = value;
            // Raised with the caller name, so bindings see a change of Name.
            OnPropertyChanged();
        }
    }

    private string? _renameName;
    /// <summary>
    /// Edit buffer for the title while IsRenaming is true. StartRenamingCommand fills it and
    /// FinishRenamingCommand copies it into Name.
    /// </summary>
    public string? RenameName
    {
        get => GetProperty(ref _renameName);

        set
        {
            // Input longer than 20 characters is ignored, so the buffer keeps its last accepted
            // value. A 21-character entry leaves the earlier text in place, and null is always
            // accepted.
            if (value != null && value.Length > 20)
                return;

            SetProperty(ref _renameName, value);
        }
    }

    /// <summary>
    /// Backing field for the rename-mode flag set by the rename commands.
    /// </summary>
    private bool _isRenaming;
    /// <summary>
    /// Property indicating whether tab item is in rename mode.
    /// </summary>
    public bool IsRenaming
    {
        // Read through the base GetProperty helper, as the other notifying properties are.
        get => GetProperty(ref _isRenaming);

        // Set to true by StartRenamingCommand and to false by FinishRenamingCommand and
        // CancelRenamingCommand.
        set => SetProperty(ref _isRenaming, value);
    }

    /// <summary>
    /// Selected document tab. CreateNewDocument, CreateMultipleDocuments and
    /// CreateSetsOfInstrumentsBatch set it, and tool creation leaves it alone.
    /// </summary>
    private InternalTabViewModel? _activeInternalTab;

    /// <summary>
    /// Currently selected internal tab viewmodel.
    /// </summary>
    public InternalTabViewModel? ActiveInternalTab
    {
        // Read through the base GetProperty helper.
        get => GetProperty(ref _activeInternalTab);
        // The callback passed to SetProperty raises ActiveInternalWorkspaceChanged, so listeners
        // learn of a new selection.
        set => SetProperty(ref _activeInternalTab, value, () =>
        {
            // Notify subscribers that the active tab has changed.
            ActiveInternalWorkspaceChanged?.Invoke(this, EventArgs.Empty);
        });
    }
    #endregion

    #region Commands

    /// <summary>
    /// Tool commands call CreateNewTool. Positions, orders, screener and wallet may each exist only
    /// once per workspace.
    /// </summary>
    public IRelayCommand NewWatchlistCommand { get; }
    /// <summary>
    /// Creates an Assets tool. It is enabled only while no Assets tool exists in InternalTools.
    /// </summary>
    public IRelayCommand NewWalletCommand { get; }
    /// <summary>
    /// Creates a Positions tool. It is enabled only while no Positions tool exists in
    /// InternalTools.
    /// </summary>
    public IRelayCommand NewPositionsCommand { get; }
    /// <summary>
    /// Creates an Orders tool. It is enabled only while no Orders tool exists in InternalTools.
    /// </summary>
    public IRelayCommand NewOrdersCommand { get; }
    /// <summary>
    /// Creates a Screener tool. It is enabled only while no Screener tool exists in InternalTools.
    /// </summary>
    public IRelayCommand NewScreenerCommand { get; }
    /// <summary>
    /// Creates an Alert tool. Its predicate is always true, so any number may exist.
    /// </summary>
    public IRelayCommand NewAlertCommand { get; }
    /// <summary>
    /// Document commands build tabs on the thread pool through CreateNewDocument or
    /// CreateSetOfInstruments.
    /// </summary>
    public IRelayCommand NewOrderBookCommand { get; }
    /// <summary>
    /// Creates a Chart document. It has no limit and is always enabled.
    /// </summary>
    public IRelayCommand NewChartCommand { get; }
    /// <summary>
    /// Builds a full PreferOrderBook instrument set with no currency pair.
    /// </summary>
    public IRelayCommand NewSetOfInstrumentsCommand { get; }

    /// <summary>
    /// Marks this workspace as favorite through Parent.MakeWorkspaceFavorite.
    /// </summary>
    public IRelayCommand FavoriteCommand { get; }
    /// <summary>
    /// The three rename commands drive IsRenaming and the RenameName buffer.
    /// </summary>
    public IRelayCommand StartRenamingCommand { get; }
    /// <summary>
    /// Ends rename mode and copies RenameName into Name.
    /// </summary>
    public IRelayCommand FinishRenamingCommand { get; }
    /// <summary>
    /// Leaves rename mode without changing Name.
    /// </summary>
    public IRelayCommand CancelRenamingCommand { get; }
    /// <summary>
    /// Asks Parent to delete this workspace.
    /// </summary>
    public IRelayCommand DeleteCommand { get; }
    /// <summary>
    /// Asks Parent to clone this workspace on the thread pool.
    /// </summary>
    public IRelayCommand CopyCommand { get; }

    #endregion

    #region InternalTabs

    /// <summary>
    /// Collection of Document tabs, which data can be aggregated and viewed from a side panel. ( Charts, OpenOrders etc. )
    /// </summary>
    public EnhancedObservableCollection<InternalTabViewModel> InternalDocuments { get; set; } = [];

    /// <summary>
    /// Collection of Tool tabs, which data can be aggregated and viewed from a side panel. ( Wallets, OpenOrders etc. )
    /// </summary>
    public ObservableCollection<InternalTabViewModel> InternalTools { get; set; } = [];

    #endregion

    /// <summary>
    /// Order matters here. Parent must be set before Load, because Load reads
    /// Parent.WindowSaveModel when no saved model exists. The commands and the InternalTools
    /// handler are in place before Load adds the saved tools, so the one-per-type commands start
    /// with the right enabled state.
    /// </summary>
    public WorkspaceTabViewModel(ILogger<WorkspaceTabViewModel> logger,
                                 CreateSavableChildViewModel<InternalTabViewModel, WorkspaceTabViewModel> createInternalTabViewModel,
                                 WorkspaceManagerViewModel parentViewModel,
                                 ApplicationStateSaveModel applicationStateSaveModel,
                                 IFullScreenModeManager fullScreenModeManager,
                                 LinkingService linkingService,
                                 Guid guid)
    {
        #region Dependency properties
        // Used by Dispose to log that the tab was disposed.
        _logger = logger;

        // Factory used by every path that builds an InternalTabViewModel.
        _createInternalTabViewModel = createInternalTabViewModel;
        // Must be set before Load runs further down.
        Parent = parentViewModel;

        // Its StateChanged event is subscribed to at the end of the constructor.
        FullScreenModeManager = fullScreenModeManager;
        // Supplies the linked model for NewSetOfInstrumentsCommand.
        _linkingService = linkingService;
        #endregion

        // Created here and driven later by LevelTriggered.
        AnimationTriggerHelper = new AnimationTriggerHelper();

        #region Properties
        // Set before Load, which receives the same guid to find this tab's save model.
        Guid = guid;
        #endregion

        #region Commands
        // Enabled only while no Positions tool exists, so at most one exists per workspace.
        NewPositionsCommand = new RelayCommand(() => CreateNewTool(InternalTabContentType.Positions),
                                               () => InternalTools.FirstOrDefault(m => m.TabContentType == InternalTabContentType.Positions) == null);

        // Enabled only while no Orders tool exists.
        NewOrdersCommand = new RelayCommand(() => CreateNewTool(InternalTabContentType.Orders),
                                               () => InternalTools.FirstOrDefault(m => m.TabContentType == InternalTabContentType.Orders) == null);

        // Enabled only while no Screener tool exists.
        NewScreenerCommand = new RelayCommand(() => CreateNewTool(InternalTabContentType.Screener),
                                               () => InternalTools.FirstOrDefault(m => m.TabContentType == InternalTabContentType.Screener) == null);

        // Enabled only while no Assets tool exists.
        NewWalletCommand = new RelayCommand(() => CreateNewTool(InternalTabContentType.Assets),
                                          () => InternalTools.FirstOrDefault(m => m.TabContentType == InternalTabContentType.Assets) == null);

        // Always enabled, so any number of watchlists may be added.
        NewWatchlistCommand = new RelayCommand(() => CreateNewTool(InternalTabContentType.Watchlist), () => true);

        // Always enabled, so any number of alerts may be added.
        NewAlertCommand = new RelayCommand(() => CreateNewTool(InternalTabContentType.Alert), () => true);

        // Any add or remove in InternalTools makes the one-per-type commands re-check their
        // predicates. Removing the only Orders tool, for example, enables NewOrdersCommand again.
        InternalTools.CollectionChanged += (sender, args) =>
        {
            // Positions predicate is re-checked.
            NewPositionsCommand.NotifyCanExecuteChanged();
            // Orders predicate is re-checked.
            NewOrdersCommand.NotifyCanExecuteChanged();
            // Screener predicate is re-checked.
            NewScreenerCommand.NotifyCanExecuteChanged();
            // Wallet predicate is re-checked.
            NewWalletCommand.NotifyCanExecuteChanged();
            // Alert is re-checked too, though its predicate is always true.
            NewAlertCommand.NotifyCanExecuteChanged();
        };

        // The async void lambda returns to the command at once. CreateNewDocument then runs on a
        // thread-pool thread and sets ActiveInternalTab from there.
        NewChartCommand = new RelayCommand(async void () =>
        {
            // Builds one Chart document tab.
            await Task.Run(() => CreateNewDocument(InternalTabContentType.Chart));
        }, () => true);

        // Same thread-pool pattern as NewChartCommand, for an order book.
        NewOrderBookCommand = new RelayCommand(async void () =>
        {
            // Builds one OrderBook document tab.
            await Task.Run(() => CreateNewDocument(InternalTabContentType.OrderBook));
        }, () => true);

        // Builds a PreferOrderBook set with no currency pair, so the spot swap step inside
        // CreateSetOfInstruments never runs for this command.
        NewSetOfInstrumentsCommand = new AsyncRelayCommand(async () =>
        {
            // The linked model comes from the linking service and the chart position from the
            // workspace configuration. Both are read when the command runs.
            await Task.Run(() => CreateSetOfInstruments(ControlsLayoutType.PreferOrderBook,
                                                        linkedModel: _linkingService.GetAvailableLinkedModel(),
                                                        chartPosition: Parent.AppConfiguration.WorkspaceGenericConfiguration.ChartPosition));
        });

        // The parent decides what favorite means for this workspace.
        FavoriteCommand = new RelayCommand(() => Parent.MakeWorkspaceFavorite(this));

        // Copies the current title into the buffer. If Name is longer than 20 characters, the
        // RenameName setter refuses it and the buffer keeps its old text.
        StartRenamingCommand = new RelayCommand(() =>
        {
            // Turns rename mode on.
            IsRenaming = true;
            // Starts the edit from the current title.
            RenameName = Name;
        });

        // Writes the buffer into Name and then empties it. A null buffer clears a custom title,
        // and text equal to the localized default is ignored by the Name setter.
        FinishRenamingCommand = new RelayCommand(() =>
        {
            // Leaves rename mode before the title changes.
            IsRenaming = false;
            // Goes through the Name setter and its checks.
            Name = RenameName;
            // Empties the buffer for the next rename.
            RenameName = string.Empty;
        });

        // RenameName is not cleared here. StartRenamingCommand overwrites it the next time.
        CancelRenamingCommand = new RelayCommand(() => IsRenaming = false);

        // The parent removes this workspace.
        DeleteCommand = new RelayCommand(() => Parent.DeleteWorkspace(this));

        // Cloning runs on a thread-pool thread, and the command stays busy until it finishes.
        CopyCommand = new AsyncRelayCommand(async () =>
        {
            // The parent builds the copy from this workspace.
            await Task.Run(() => Parent.CloneWorkspace(this));
        }, () => true);

        #endregion
        // Fills InternalDocuments and InternalTools from saved state before full-screen changes
        // are listened to.
        Load(applicationStateSaveModel, guid);
        // Keeps IsFullScreen bindings in step with the manager.
        FullScreenModeManager.StateChanged += FullScreenManager_StateChanged;
    }

    #region Methods
    /// <summary>
    /// Creates a set of instrument tabs and applies the given currency pair, linked model and locked exchange to them.
    /// </summary>
    /// <returns>Layout of the created set, or null when neither a chart nor an order book was requested.</returns>
    public InstrumentsLayoutSet? CreateSetOfInstruments(ControlsLayoutType controlsLayoutType,
                                                        CurrencyPair? currencyPair = null,
                                                        LinkedModel? linkedModel = null,
                                                        CommonExchangeType? lockedExchange = null,
                                                        bool includeChart = true,
                                                        bool includeOrderBook = true,
                                                        ChartPosition chartPosition = ChartPosition.Bottom)
    {
        // With neither part requested, it returns before any save model or tab is created.
        if (!includeChart && !includeOrderBook)
            return null;

        // Collects the guids of the new tabs in creation order.
        List<Guid> internalTabGuids = [];
        // CreateMultipleDocuments has already added the tabs to InternalDocuments and made the
        // last one active. The adjustments below apply to tabs that are already visible.
        List<InternalTabViewModel> internalTabs = CreateMultipleDocuments(controlsLayoutType,
                                                                          includeChart,
                                                                          includeOrderBook,
                                                                          chartPosition);

        foreach (InternalTabViewModel vm in internalTabs)
        {
            // Recorded so the returned layout can refer to the tabs by guid.
            internalTabGuids.Add(vm.Guid);

            // The locked exchange is applied only when the tab offers a LockedExchangeModel for
            // that exchange. Otherwise the tab keeps its current selection.
            if (lockedExchange is not null)
            {
                // Looks for the first entry whose LockedExchange equals the requested exchange.
                LockedExchangeModel? matchingLockedExchange = vm.LockedExchanges.FirstOrDefault(
                    e => e.LockedExchange == lockedExchange);
                // Assigned only when a match exists.
                if (matchingLockedExchange is not null)
                    vm.LockedExchange = matchingLockedExchange;
            }

            // Only contents deriving from InstrumentViewModelBase take the pair. Other content
            // types skip this step.
            if (currencyPair is not null && vm.CurrentContentViewModel is
                InstrumentViewModelBase instrumentViewModel)
            {
                // Applies the requested pair to this tab's content.
                instrumentViewModel.SetCurrencyPair(currencyPair);
            }

            // Assigned only when one was given, so existing links stay untouched otherwise.
            if (linkedModel is not null)
                vm.LinkedModel = linkedModel;
        }

        // Only a spot pair in a PreferOrderBook set reaches the swap step. A futures pair, or a
        // PreferChart set, keeps every tab as it is.
        if (currencyPair is not null
            && controlsLayoutType == ControlsLayoutType.PreferOrderBook
            && currencyPair.MarketType == MarketType.Spot)
        {
            // Configuration flag that decides which order book is swapped and whether charts are
            // swapped.
            bool futuresFirst = Parent.AppConfiguration.WorkspaceGenericConfiguration.AggregatedSetIsFuturesFirstByDefault;

            // Contents are taken in creation order, which is the on-screen order.
            List<ViewModelBase> contents = internalTabs
                .Select(itvm => itvm.CurrentContentViewModel)
                .ToList();

            // Only order-book contents are considered for the swap.
            List<OrderBookViewModel> orderBooks = contents.OfType<OrderBookViewModel>().ToList();
            // With the default layout [OrderBook, OrderBook, Chart], futuresFirst picks the first
            // order book and otherwise the last. Only one of the two has TrySwapMarketType called.
            OrderBookViewModel? orderBook = futuresFirst
                ? orderBooks.FirstOrDefault()
                : orderBooks.LastOrDefault();

            // Nothing happens when the set contains no order book.
            orderBook?.TrySwapMarketType();

            // Charts are also swapped, but only when futuresFirst is set.
            if (futuresFirst)
            {
                // Every chart in the set has TrySwapMarketType called.
                foreach (ChartViewModel chart in contents.OfType<ChartViewModel>())
                    chart.TrySwapMarketType();
            }
        }

        // The guids follow the on-screen order chosen by BuildInstrumentSetSaveModels.
        return new InstrumentsLayoutSet(controlsLayoutType, internalTabGuids, chartPosition);
    }

    /// <summary>
    /// Batch alternative to <see cref="CreateSetOfInstruments"/> that adds all created tabs to the
    /// <see cref="InternalDocuments"/> collection in a single operation.
    /// </summary>
    /// <param name="specs">Specifications of instrument sets.</param>
    /// <returns>Collection of instrument sets successfully created and added to the <see cref="InternalDocuments"/> collection.</returns>
    public List<InstrumentsLayoutSet> CreateSetsOfInstrumentsBatch(
        List<InstrumentSetSpec> specs)
    {
        // An empty spec list returns before any shared state is touched.
        if (specs.Count == 0)
            return [];

        // 1. Build save-models (need master SaveModel list, so keep serial).
        List<List<InternalTabSaveModel>> saveModelsPerSet = new(specs.Count);
        // Sizes the combined lists and decides whether there is anything to do.
        int totalTabCount = 0;

        foreach (InstrumentSetSpec spec in specs)
        {
            // A spec with neither chart nor order book gets an empty list but keeps its slot, so
            // saveModelsPerSet[i] always matches specs[i].
            List<InternalTabSaveModel> saveModels = spec.IncludeChart || spec.IncludeOrderBook
                ? BuildInstrumentSetSaveModels(
                    spec.ControlsLayoutType,
                    spec.IncludeChart,
                    spec.IncludeOrderBook,
                    spec.ChartPosition)
                : [];

            // Kept in spec order so later loops can index by spec.
            saveModelsPerSet.Add(saveModels);
            // Adds this spec's tab count to the total.
            totalTabCount += saveModels.Count;
        }

        // If no spec yields a tab, it returns before touching the session state.
        if (totalTabCount == 0)
            return [];

        // Concatenate for the single master-list Add call (order preserved per-set).
        List<InternalTabSaveModel> allSaveModels = new(totalTabCount);
        // Joins the per-set lists in spec order.
        foreach (List<InternalTabSaveModel> group in saveModelsPerSet)
            allSaveModels.AddRange(group);

        // All save models enter the shared list before any factory call below.
        ApplicationStateSaveModel.InternalTabSaveModels.AddRange(allSaveModels);
        // Cached count reused by the three loops below.
        int specCount = specs.Count;
        // For each spec with a precision override, one OrderBookStateSaveModel is added per
        // order-book save model before the view models exist. A PreferOrderBook spec with an
        // override of 0.5 adds two entries with DynamicPrecisionStep 0.5.
        for (int i = 0; i < specCount; i++)
        {
            // Read per spec; null means no override.
            decimal? dynamicPrecision = specs[i].OrderBookDynamicPrecisionOverride;
            // Null skips the spec. Otherwise the value is bound to capturedPrecision.
            if (dynamicPrecision is not decimal capturedPrecision)
                continue;
            // Walks only this spec's own save models.
            foreach (InternalTabSaveModel saveModel in saveModelsPerSet[i])
            {
                // Only order-book save models get a precision entry; charts are skipped.
                if (saveModel.InternalTabContentType == InternalTabContentType.OrderBook)
                {
                    // The new entry shares the order book's guid.
                    ApplicationStateSaveModel.OrderBookStateSaveModels.Add(new OrderBookStateSaveModel(saveModel.Guid)
                    {
                        DynamicPrecisionStep = capturedPrecision
                    });
                }
            }
        }

        // 2. Materialise each spec's InternalTabViewModels on its own worker (without touching the documents collection).
        Task<List<InternalTabViewModel>>[] internalTabTasks = new Task<List<InternalTabViewModel>>[specs.Count];

        for (int i = 0; i < specCount; i++)
        {
            // Per-iteration copies keep each worker lambda bound to its own spec rather than to
            // the loop variable.
            int localIndex = i;
            // This spec's save models, taken by index.
            List<InternalTabSaveModel> saveModels = saveModelsPerSet[localIndex];
            // Layout type that every tab of this spec will receive.
            ControlsLayoutType capturedLayoutType = specs[localIndex].ControlsLayoutType;

            // A spec without tabs gets an already-completed empty task, so every slot in the array
            // holds a task.
            if (saveModels.Count == 0)
            {
                // Completed task holding an empty list.
                internalTabTasks[localIndex] = Task.FromResult(new List<InternalTabViewModel>());
                continue;
            }

            // Specs are built in parallel on thread-pool workers. Within one spec, tabs are
            // created one after another in save-model order.
            internalTabTasks[localIndex] = Task.Run(() =>
            {
                // Sized to this spec's tab count.
                List<InternalTabViewModel> viewModels = new(saveModels.Count);

                foreach (InternalTabSaveModel saveModel in saveModels)
                {
                    // Built from this spec's save model guid.
                    InternalTabViewModel vm = _createInternalTabViewModel(this, saveModel.Guid);
                    // Each tab gets its spec's layout type, as CreateMultipleDocuments does.
                    vm.ControlsLayoutType = capturedLayoutType;
                    viewModels.Add(vm);
                }

                // The list becomes the task's result.
                return viewModels;
            });
        }

        // Blocks the calling thread until every worker finishes. If a factory call throws, WaitAll
        // throws an AggregateException, and no tab from this batch reaches InternalDocuments.
        Task.WaitAll(internalTabTasks);

        // 3. Apply post-materialisation mutations and collect aggregates on the caller thread.
        List<InstrumentsLayoutSet> results = new(specCount);
        List<InternalTabViewModel> allInternalTabs = new(totalTabCount);
        // Read once and used for every spec in this batch.
        bool futuresFirst = Parent.AppConfiguration.WorkspaceGenericConfiguration.AggregatedSetIsFuturesFirstByDefault;

        for (int i = 0; i < specCount; i++)
        {
            // The spec matching this task by index.
            InstrumentSetSpec spec = specs[i];
            // Result does not block, because WaitAll has already returned.
            List<InternalTabViewModel> internalTabs = internalTabTasks[i].Result;

            // Empty specs get no entry in results, so results can be shorter than specs and cannot
            // be indexed by spec position.
            if (internalTabs.Count == 0)
                continue;

            // Sized to this set's tab count.
            List<Guid> internalTabGuids = new(internalTabs.Count);
            foreach (InternalTabViewModel vm in internalTabs)
            {
                // Recorded for the returned layout.
                internalTabGuids.Add(vm.Guid);

                // Same locked-exchange rule as CreateSetOfInstruments: applied only when the tab
                // offers a matching LockedExchangeModel.
                if (spec.LockedExchange is CommonExchangeType lockedExchange)
                {
                    // First entry whose LockedExchange equals the requested exchange.
                    LockedExchangeModel? matchingLockedExchange = vm.LockedExchanges.FirstOrDefault(
                        e => e.LockedExchange == lockedExchange);
                    // Assigned only when a match exists.
                    if (matchingLockedExchange is not null)
                        vm.LockedExchange = matchingLockedExchange;
                }

                // Only InstrumentViewModelBase contents take the spec's pair.
                if (spec.CurrencyPair is not null && vm.CurrentContentViewModel is
                    InstrumentViewModelBase instrumentViewModel)
                {
                    // Applies the spec's pair to this tab's content.
                    instrumentViewModel.SetCurrencyPair(spec.CurrencyPair);
                }

                // Assigned only when the spec gives one.
                if (spec.LinkedModel is not null)
                    vm.LinkedModel = spec.LinkedModel;
            }

            // Same spot and PreferOrderBook swap rule as the single-set method, applied per spec.
            if (spec.CurrencyPair is not null
                && spec.ControlsLayoutType == ControlsLayoutType.PreferOrderBook
                && spec.CurrencyPair.MarketType == MarketType.Spot)
            {
                // Contents in on-screen order.
                List<ViewModelBase> contents = internalTabs
                    .Select(v => v.CurrentContentViewModel)
                    .ToList();

                // Only order-book contents are considered.
                List<OrderBookViewModel> orderBooks = contents.OfType<OrderBookViewModel>().ToList();
                // First or last order book, chosen by futuresFirst.
                OrderBookViewModel? orderBook = futuresFirst
                    ? orderBooks.FirstOrDefault()
                    : orderBooks.LastOrDefault();

                // Skipped when the set has no order book.
                orderBook?.TrySwapMarketType();

                // Charts are swapped only when futuresFirst is set.
                if (futuresFirst)
                {
                    // Every chart in this set has TrySwapMarketType called.
                    foreach (ChartViewModel chart in contents.OfType<ChartViewModel>())
                        chart.TrySwapMarketType();
                }
            }

            // Gathered so every set can be added in one call below.
            allInternalTabs.AddRange(internalTabs);

            // One layout per non-empty spec, with guids in on-screen order.
            results.Add(new InstrumentsLayoutSet(
                spec.ControlsLayoutType,
                internalTabGuids,
                spec.ChartPosition));
        }

        // When nothing was built, InternalDocuments and ActiveInternalTab stay unchanged.
        if (allInternalTabs.Count > 0)
        {
            // All tabs from all sets go in through one AddRange call instead of one Add per tab.
            InternalDocuments.AddRange(allInternalTabs,
                NotifyCollectionChangedAction.Add);

            // Local reference to the documents collection.
            EnhancedObservableCollection<InternalTabViewModel> documents = InternalDocuments;
            // The last tab of the last non-empty spec becomes active.
            ActiveInternalTab = documents[documents.Count - 1];
        }

        return results;
    }

    /// <summary>
    /// Re-raises the manager's state change as a change of IsFullScreen.
    /// </summary>
    private void FullScreenManager_StateChanged()
    {
        // Bindings re-read IsFullScreen from the manager.
        OnPropertyChanged(nameof(IsFullScreen));
    }

    /// <summary>
    /// The new save model is parented to this workspace and typed Tool. Adding to InternalTools
    /// fires the handler that re-checks the one-per-type commands. ActiveInternalTab is not
    /// changed.
    /// </summary>
    public InternalTabViewModel CreateNewTool(InternalTabContentType contentType)
    {
        // Parented to this workspace's save model.
        InternalTabSaveModel newInternalTabSaveModel = new(WorkspaceTabSaveModel.Guid)
        {
            InternalTabType = InternalTabType.Tool,
            InternalTabContentType = contentType,
        };

        // Added before the factory call, which receives only the guid.
        ApplicationStateSaveModel.InternalTabSaveModels.Add(newInternalTabSaveModel);
        // Built from the new guid.
        InternalTabViewModel itvm = _createInternalTabViewModel(this, newInternalTabSaveModel.Guid);
        // Triggers the can-execute refresh set up in the constructor.
        InternalTools.Add(itvm);
        return itvm;
    }

    /// <summary>
    /// Like CreateNewTool, but typed Document. The new tab is added to InternalDocuments and
    /// selected. The commands call this from a thread-pool thread.
    /// </summary>
    public InternalTabViewModel CreateNewDocument(InternalTabContentType contentType)
    {
        // Parented to this workspace's save model.
        InternalTabSaveModel newInternalTabSaveModel = new(WorkspaceTabSaveModel.Guid)
        {
            InternalTabType = InternalTabType.Document,
            InternalTabContentType = contentType,

        };

        // Added before the factory call.
        ApplicationStateSaveModel.InternalTabSaveModels.Add(newInternalTabSaveModel);
        // Built from the new guid.
        InternalTabViewModel itvm = _createInternalTabViewModel(this, newInternalTabSaveModel.Guid);
        // Appended at the end of the document list.
        InternalDocuments.Add(itvm);
        // The tab just appended is the last one, so it becomes active.
        ActiveInternalTab = InternalDocuments.Last();
        return itvm;
    }

    /// <summary>
    /// Generates and materializes a transient InternalTabViewModel for a free-floating tab, optionally with the given
    /// currency pair. The backing session save-model is removed again right after the view model has been created.
    /// </summary>
    public InternalTabViewModel CreateDetachedTab(InternalTabContentType contentType, CurrencyPair? pair = null)
    {
        // A null pair, or one equal to CurrencyPairDefaults.Instance, leaves the save model
        // without a pair. Otherwise DisplaySymbol, ExchangeType and MarketType are copied into a
        // new CurrencyPairBase.
        InternalTabSaveModel saveModel = new(WorkspaceTabSaveModel.Guid)
        {
            InternalTabType = InternalTabType.Document,
            InternalTabContentType = contentType,
            CurrencyPair = pair is null || pair == CurrencyPairDefaults.Instance ? null : new CurrencyPairBase
            {
                Symbol = pair.DisplaySymbol,
                ExchangeType = pair.ExchangeType,
                MarketType = pair.MarketType,
            },
        };

        // The save model is in the shared list only while the factory runs. Afterwards it is
        // removed, so a session save does not keep it.
        ApplicationStateSaveModel.InternalTabSaveModels.Add(saveModel);
        // Built from the temporary save model's guid.
        InternalTabViewModel itvm = _createInternalTabViewModel(this, saveModel.Guid);
        // Removes the temporary save model again.
        ApplicationStateSaveModel.InternalTabSaveModels.Remove(saveModel);
        // The tab is in neither InternalDocuments nor InternalTools, so Save, DisposeInternalTabs
        // and Dispose of this workspace do not reach it.
        return itvm;
    }

    /// <summary>
    /// Creates a set comprised of chart and order book tabs.
    /// </summary>
    /// <returns>The internal tabs that were added to the workspace.</returns>
    public List<InternalTabViewModel> CreateMultipleDocuments(ControlsLayoutType controlsLayoutType,
                                                              bool includeChart = true,
                                                              bool includeOrderBook = true,
                                                              ChartPosition chartPosition = ChartPosition.Bottom)
    {
        // The layout and order come from BuildInstrumentSetSaveModels.
        List<InternalTabSaveModel> newInternalTabSaveModels = BuildInstrumentSetSaveModels(controlsLayoutType,
                                                                                            includeChart,
                                                                                            includeOrderBook,
                                                                                            chartPosition);

        // An empty layout returns before any state changes, and ActiveInternalTab keeps its value.
        if (newInternalTabSaveModels.Count == 0)
            return [];

        // The save models enter the shared list before the factory calls below.
        ApplicationStateSaveModel.InternalTabSaveModels.AddRange(newInternalTabSaveModels);

        // Tabs are built in save-model order, and each one gets the requested layout type.
        List<InternalTabViewModel> internalTabViewModels = newInternalTabSaveModels.Select(sm =>
        {
            InternalTabViewModel itvm = _createInternalTabViewModel(this, sm.Guid);
            itvm.ControlsLayoutType = controlsLayoutType;
            return itvm;
        }).ToList();

        // All new tabs are appended in one call.
        InternalDocuments.AddRange(internalTabViewModels, NotifyCollectionChangedAction.Add);
        // Local reference to the documents collection.
        EnhancedObservableCollection<InternalTabViewModel> internalDocuments = InternalDocuments;
        // The last new tab becomes active. With a bottom chart, that is the chart.
        ActiveInternalTab = internalDocuments[internalDocuments.Count - 1];
        return internalTabViewModels;
    }

    /// <summary>
    /// Only builds the list. Nothing is added to the session state here, so callers decide when to
    /// register the save models.
    /// </summary>
    private List<InternalTabSaveModel> BuildInstrumentSetSaveModels(ControlsLayoutType controlsLayoutType,
                                                                     bool includeChart,
                                                                     bool includeOrderBook,
                                                                     ChartPosition chartPosition)
    {
        // Each call returns a new save model, so the two order books of a PreferOrderBook set have
        // separate save models.
        InternalTabSaveModel NewOrderBookSaveModel()
            => new(WorkspaceTabSaveModel.Guid)
            {
                InternalTabType = InternalTabType.Document,
                InternalTabContentType = InternalTabContentType.OrderBook,
            };

        // Builds one chart document save model.
        InternalTabSaveModel NewChartSaveModel()
            => new(WorkspaceTabSaveModel.Guid)
            {
                InternalTabType = InternalTabType.Document,
                InternalTabContentType = InternalTabContentType.Chart,
            };

        // Filled in on-screen order by the switch below.
        List<InternalTabSaveModel> newInternalTabSaveModels = [];

        // The list order fixes the on-screen order. The chart is placed first (Top) or last
        // (Bottom). PreferOrderBook adds two order books and PreferChart adds one. For example,
        // PreferOrderBook with a bottom chart gives [OrderBook, OrderBook, Chart]. Any other
        // layout type yields an empty list.
        switch (controlsLayoutType)
        {
            // Two order books between the optional top and bottom chart positions.
            case ControlsLayoutType.PreferOrderBook:
                // Chart first when it sits on top.
                if (includeChart && chartPosition == ChartPosition.Top)
                    newInternalTabSaveModels.Add(NewChartSaveModel());
                // Both order books are added together or not at all.
                if (includeOrderBook)
                {
                    // First order book.
                    newInternalTabSaveModels.Add(NewOrderBookSaveModel());
                    // Second order book.
                    newInternalTabSaveModels.Add(NewOrderBookSaveModel());
                }
                // Chart last when it sits at the bottom.
                if (includeChart && chartPosition == ChartPosition.Bottom)
                    newInternalTabSaveModels.Add(NewChartSaveModel());
                // Ends the PreferOrderBook layout.
                break;

            // Same placement with one order book. A top chart gives [Chart, OrderBook], and
            // includeChart false gives [OrderBook].
            case ControlsLayoutType.PreferChart:
                // Chart first when it sits on top.
                if (includeChart && chartPosition == ChartPosition.Top)
                    newInternalTabSaveModels.Add(NewChartSaveModel());
                // The single order book.
                if (includeOrderBook)
                    newInternalTabSaveModels.Add(NewOrderBookSaveModel());
                // Chart last when it sits at the bottom.
                if (includeChart && chartPosition == ChartPosition.Bottom)
                    newInternalTabSaveModels.Add(NewChartSaveModel());
                // Ends the PreferChart layout.
                break;
        }

        // Empty for any layout type the switch does not handle.
        return newInternalTabSaveModels;
    }

    /// <summary>
    /// Triggers the tab animation for the given count.
    /// </summary>
    public void LevelTriggered(int count)
    {
        // Forwards the count to the helper created in the constructor.
        AnimationTriggerHelper.Trigger(count);
    }

    /// <summary>
    /// Disposes documents first, then tools, and empties both collections. Clearing InternalTools
    /// fires the handler that re-enables the one-per-type tool commands.
    /// </summary>
    private void DisposeInternalTabs()
    {
        // Copies are iterated, so the loop never walks the live collections while each Dispose
        // runs.
        List<InternalTabViewModel> documentsSnapshot = [.. InternalDocuments];
        // Same snapshot for the tools.
        List<InternalTabViewModel> toolsSnapshot = [.. InternalTools];

        // Documents are disposed first, then tools.
        foreach (InternalTabViewModel vm in documentsSnapshot.Concat(toolsSnapshot))
            vm.Dispose();

        // The collections are emptied only after every tab is disposed.
        InternalDocuments.Clear();
        // Fires the can-execute refresh for the tool commands.
        InternalTools.Clear();
    }

    /// <summary>
    /// Internal tabs are disposed before the base class, and a soft memory collection is requested
    /// last.
    /// </summary>
    public override void Dispose()
    {
        // Disposes the children before this view model.
        DisposeInternalTabs();
        // Base disposal runs after the children.
        base.Dispose();
        // Logs that this tab has been disposed.
        _logger.LogInformation("WorkspaceTabItemViewModel has been disposed.");
        // Asked for only after everything above has been released.
        MemoryReclaimer.RequestSoftCollect();
    }
    #endregion

    #region Savable

    /// <summary>
    /// Session save model of this workspace tab.
    /// </summary>
    public WorkspaceTabSaveModel WorkspaceTabSaveModel { get; set; }

    /// <summary>
    /// Load save model and construct a view from its members.
    /// </summary>
    public void Load(ApplicationStateSaveModel applicationStateSaveModel, Guid guid)
    {
        // Stored for use by the creation methods and by Save.
        ApplicationStateSaveModel = applicationStateSaveModel;

        // When no saved model has this guid, a new one is made under the parent window's guid. It
        // is not added to the list here.
        WorkspaceTabSaveModel = applicationStateSaveModel.WorkspaceTabSaveModels.Find(model => model.Guid == guid)
                                ?? new WorkspaceTabSaveModel(Parent.WindowSaveModel.Guid, guid);

        // With an empty title, the "Name = Name" assignment leaves _name null, because the getter
        // returns the localized default and the setter ignores it.
        Name = string.IsNullOrEmpty(WorkspaceTabSaveModel.Title) ? Name : WorkspaceTabSaveModel.Title;

        // Children are matched by ParentGuid, and their order in the shared list sets their order
        // in each collection.
        List<InternalTabSaveModel> internalTabSaveModels = ApplicationStateSaveModel.InternalTabSaveModels.FindAll(model =>
            model.ParentGuid == WorkspaceTabSaveModel.Guid);

        // Documents are loaded first. ActiveInternalTab is not set here.
        foreach (InternalTabSaveModel internalTabSaveModel in internalTabSaveModels.Where(m => m.InternalTabType == InternalTabType.Document))
        {
            // Built from the saved guid.
            InternalDocuments.Add(_createInternalTabViewModel(this, internalTabSaveModel.Guid));
        }

        // Tools are added one by one, so the can-execute handler runs after each one.
        foreach (InternalTabSaveModel internalTabSaveModel in internalTabSaveModels.Where(m => m.InternalTabType == InternalTabType.Tool))
        {
            // Built from the saved guid.
            InternalTools.Add(_createInternalTabViewModel(this, internalTabSaveModel.Guid));
        }
    }

    /// <summary>
    /// Disposes all internal tabs and recreates them from the current session state.
    /// </summary>
    public void ClearAndReloadFromState()
    {
        // Dispose all existing internal tabs to free their WPF resources (charts, orderbooks, etc.)
        DisposeInternalTabs();

        // Re-create internal tabs from the current (already mutated) save model
        List<InternalTabSaveModel> internalTabSaveModels = ApplicationStateSaveModel.InternalTabSaveModels.FindAll(model =>
            model.ParentGuid == WorkspaceTabSaveModel.Guid);

        // Same rebuild as in Load. Name and WorkspaceTabSaveModel are not read again, and
        // ActiveInternalTab is not reassigned.
        foreach (InternalTabSaveModel internalTabSaveModel in internalTabSaveModels.Where(m => m.InternalTabType == InternalTabType.Document))
        {
            // Rebuilt from the saved guid.
            InternalDocuments.Add(_createInternalTabViewModel(this, internalTabSaveModel.Guid));
        }

        // Tools are rebuilt after documents.
        foreach (InternalTabSaveModel internalTabSaveModel in internalTabSaveModels.Where(m => m.InternalTabType == InternalTabType.Tool))
        {
            // Rebuilt from the saved guid.
            InternalTools.Add(_createInternalTabViewModel(this, internalTabSaveModel.Guid));
        }
    }

    /// <summary>
    /// Writes the current state of this tab and its internal tabs into the session save model.
    /// </summary>
    public void Save()
    {
        // With no custom name, this stores the localized default text as it reads at save time.
        WorkspaceTabSaveModel.Title = Name;

        // Appended with no check for an existing entry, so each Save call adds this model to the
        // list once more.
        ApplicationStateSaveModel.WorkspaceTabSaveModels.Add(WorkspaceTabSaveModel);

        // Each document writes its own state after the workspace's own state.
        foreach (InternalTabViewModel itvm in InternalDocuments)
        {
            // The child writes its own state.
            itvm.Save();
        }

        // Tools are saved after documents.
        foreach (InternalTabViewModel itvm in InternalTools)
        {
            // The child writes its own state.
            itvm.Save();
        }
    }

    #endregion
}
