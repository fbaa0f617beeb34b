/*
 * Backs a watchlist side panel by keeping a set of option models (columns, filter tags, filtering
 * modes and two per-exchange spot/futures adder lists) in step with the active WatchlistModel, and
 * writing user edits back into that model and the shared WatchlistManager. Setting
 * ActiveWatchlistModel resyncs the option models and re-runs InitializePlot, which prepares the
 * attached watchlist control and asks the manager to begin updating for the new model, given the
 * previous one. Sorting, flag sorting, search, ticker copying, linking and chart-set commands all
 * go through the control's RefreshService, which exists only after InitializePlot has received an
 * IWatchlistControl. Manager event handlers run their work through Executor.UseMainThread. Dispose
 * detaches the adapter, manager, search, localization and filtering-adder handlers and stops the
 * manager's updating for the active model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Constants;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Application;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;
using JalbeDex.DataAccessLayer.SystemServices;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetBase;
using JalbeDex.Presentation.Controls.Watchlist.WatchlistBase;
using JalbeDex.Presentation.SystemSpecific;
using JalbeDex.Presentation.ViewModels.Base;

namespace JalbeDex.Presentation.ViewModels.Main.WorkspaceSidePanel;

/// <summary>
/// Load and Save persist the active watchlist by its Id in the parent tab's save model, and SetLink
/// with ChangeLinkedModel send the selected currency pair through the linking service.
/// </summary>
public class WatchlistViewModel : ViewModelBase, ISavableViewModel, ISpreadsheetViewModel, IOneWayLinkable
{
    /// <summary>
    /// Owns the watchlist and group collections. WatchlistModels and WatchlistGroupModels hand out
    /// the manager's collections rather than building their own.
    /// </summary>
    private readonly WatchlistManager _watchlistManager;
    /// <summary>
    /// Supplies the tab save model used by Load and Save, and through its Parent chain the window
    /// and configuration used to open chart sets.
    /// </summary>
    private readonly InternalTabViewModel _parentViewModel;
    private readonly AppConfiguration _appConfiguration;

    /// <summary>
    /// Backing field for CurrentFilteringMode. SyncActiveModel writes it directly so the setter's
    /// ChangeFilteringMode call is not run again for a value read from the model.
    /// </summary>
    private WatchlistFilteringModeModel _currentFilteringMode;
    private bool _isFilteringEnabled;
    private bool _isActiveFilteringMode;

    /// <summary>
    /// Model that was last handed to the control in InitializePlot, passed to
    /// BeginUpdatingWatchlistIfNeeded next to the new active model. It is null until InitializePlot
    /// first runs with a control attached.
    /// </summary>
    private WatchlistModel _previousWatchlistModel;
    private WatchlistModel _activeWatchlistModel;

    private bool _isRenaming;
    /// <summary>
    /// Gate for FilteringMultiAdderOnMarketTypeChanged. It starts false, so adder changes made
    /// before the first sync are ignored. SyncMultiAdders turns it off while it sets flags one by
    /// one, so the manager is not sent half-updated sets.
    /// </summary>
    private bool _multiAdderReactionEnabled;

    /// <summary>
    /// Assigned only by InitializePlot when it receives an IWatchlistControl, and null-checked
    /// before every use. Until then, commands that need a selected pair or a refresh do nothing.
    /// </summary>
    private IWatchlistControl _watchlistControl;

    public TextSearchHelper TextSearchHelper { get; }
    public WatchlistAdapter WatchlistAdapter { get; }
    public IHandlingNotificationManager NotificationManager { get; }
    public ICursorNotificationManager CursorNotificationManager { get; }
    
    public EnhancedObservableCollection<WatchlistModel> WatchlistModels { get; }

    public WatchlistFilteringModeModel CurrentFilteringMode
    {
        get => _currentFilteringMode;
        // Requires an active watchlist, because the callback dereferences _activeWatchlistModel.
        // Both flags come from the model's resulting mode rather than from value. For example,
        // Disabled gives false and false, Active gives true and true, and any other mode gives
        // enabled true with active false.
        set => SetProperty(ref _currentFilteringMode, value, () =>
        {
            _activeWatchlistModel.ChangeFilteringMode(value.Type);

            IsFilteringEnabled = _activeWatchlistModel.WatchlistFilteringMode != WatchlistFilteringMode.Disabled;
            IsActiveFilteringMode = _activeWatchlistModel.WatchlistFilteringMode == WatchlistFilteringMode.Active;
        });
    }

    public bool IsFilteringEnabled
    {
        get => _isFilteringEnabled; 
        set => SetProperty(ref _isFilteringEnabled, value);
    }

    public bool IsActiveFilteringMode
    {
        get => _isActiveFilteringMode; 
        set => SetProperty(ref _isActiveFilteringMode, value);
    }

    /// <summary>
    /// Read from the manager on every access, so groups added or removed there appear here.
    /// </summary>
    public EnhancedObservableCollection<WatchlistGroupModel> WatchlistGroupModels => _watchlistManager.WatchlistGroupModels;

    public WatchlistModel ActiveWatchlistModel
    {
        get => _activeWatchlistModel;
        // After the resync, the task from InitializePlot is discarded and not awaited. With no
        // control attached yet, it returns at once.
        set => SetNotNullableProperty(ref _activeWatchlistModel, value, () =>
        {
            SyncActiveModel(value);
            _ = InitializePlot();
        });
    }

    public bool IsRenaming
    {
        get => _isRenaming; 
        set => SetProperty(ref _isRenaming, value);
    }

    /// <summary>
    /// Columns, Filters, FilteringModes and both adder lists are filled once in the constructor.
    /// MultiAdders only stages changes until ApplyCurrencyPairAdders runs, whereas each
    /// FilteringMultiAdders change is sent to the manager straight away.
    /// </summary>
    public List<WatchlistColumnModel> Columns { get; } = [];
    public List<WatchlistFilterModel> Filters { get; } = [];
    public List<WatchlistFilteringModeModel> FilteringModes { get; } = [];
    public List<WatchlistMultiAdderModel> MultiAdders { get; } = []; 
    public List<WatchlistMultiAdderModel> FilteringMultiAdders { get; } = []; 

    /// <summary>
    /// The Contains guards stop a column from being added twice or removed when absent. Sorting by
    /// enum value keeps a fixed column order whatever order they were clicked in. For example, [A,
    /// C] plus B becomes [A, C, B] and then [A, B, C]. The control is refreshed even when nothing
    /// changed.
    /// </summary>
    private void ColumnModelOnOnSelectionChanged(WatchlistColumnModel model)
    {
        if (model.IsSelected && 
            !_activeWatchlistModel.Columns.Contains(model.Type))
        {
            _activeWatchlistModel.Columns.Add(model.Type);
            _activeWatchlistModel.Columns.Sort((a, b) => a.CompareTo(b));
        }
        else if (!model.IsSelected && 
                 _activeWatchlistModel.Columns.Contains(model.Type))
        {
            _activeWatchlistModel.Columns.Remove(model.Type);
            _activeWatchlistModel.Columns.Sort((a, b) => a.CompareTo(b));
        }
        
        _watchlistControl?.RefreshService.RefreshColumns(_activeWatchlistModel.Columns);
    }

    /// <summary>
    /// Same guards as for columns, but the change goes through EnableFilter or DisableFilter on the
    /// model, and the control is not refreshed here.
    /// </summary>
    private void FilterModelOnOnSelectionChanged(WatchlistFilterModel model)
    {
        if (model.IsSelected &&
            !_activeWatchlistModel.EnabledFilters.Contains(model.Type))
        {
            _activeWatchlistModel.EnableFilter(model.Type);
        }
        else if (!model.IsSelected &&
                 _activeWatchlistModel.EnabledFilters.Contains(model.Type))
        {
            _activeWatchlistModel.DisableFilter(model.Type);
        }
    }

    /// <summary>
    /// Pushes the given model's state into every option model, so the panel shows what that
    /// watchlist holds. It runs on activation and when the manager reports a reset of the active
    /// model.
    /// </summary>
    private void SyncActiveModel(WatchlistModel model)
    {
        foreach (var columnModel in Columns)
        {
            if (model.Columns.Contains(columnModel.Type))
            {
                columnModel.SetSelection(true);
            }
            else
            {
                columnModel.SetSelection(false);
            }
        }

        foreach (var filterModel in Filters)
        {
            if (model.EnabledFilters.Contains(filterModel.Type))
            {
                filterModel.SetSelection(true);
            }
            else
            {
                filterModel.SetSelection(false);
            }
        }

        IsFilteringEnabled = model.WatchlistFilteringMode != WatchlistFilteringMode.Disabled;
        IsActiveFilteringMode = _activeWatchlistModel.WatchlistFilteringMode == WatchlistFilteringMode.Active;

        SyncMultiAdders(MultiAdders, model.EnabledExchangeAndMarketTypeKeys);
        SyncMultiAdders(FilteringMultiAdders, model.FilteringExchangeAndMarketTypeKeys);

        // Changes the selected mode only when it differs, and raises the property change by hand
        // instead of using the setter. If no FilteringModes entry matches, the previous selection
        // stays as it was.
        if (model.WatchlistFilteringMode != _currentFilteringMode.Type)
        {
            var mode = FilteringModes.FirstOrDefault(m => m.Type == model.WatchlistFilteringMode);

            if (mode is not null)
            {
                _currentFilteringMode = mode;
                OnPropertyChanged(nameof(CurrentFilteringMode));
            }
        }
    }

    /// <summary>
    /// Rebuilds the full key set from every filtering adder on each change and replaces the model's
    /// filtering sources with it on a thread-pool task. The task is not awaited, so its failures
    /// are not seen here. For example, one exchange with spot and futures both ticked gives two
    /// keys.
    /// </summary>
    private void FilteringMultiAdderOnMarketTypeChanged()
    {
        if (!_multiAdderReactionEnabled)
        {
            return;
        }

        var adders = new HashSet<ExchangeAndMarketTypeKey>();
        
        foreach (var multiAdder in FilteringMultiAdders)
        {
            if (multiAdder.IsSpotAdded)
            {
                adders.Add(new ExchangeAndMarketTypeKey(multiAdder.ExchangeType, MarketType.Spot));
            }

            if (multiAdder.IsFuturesAdded)
            {
                adders.Add(new ExchangeAndMarketTypeKey(multiAdder.ExchangeType, MarketType.Futures));
            }
        }
        
        _ = Task.Run(async () =>
        {
            await _watchlistManager.SwapFilteringAdders(
                ActiveWatchlistModel, 
                adders.ToList());
        });
    }

    /// <summary>
    /// Both flags are cleared first, so exchanges absent from modelSets end up with nothing ticked.
    /// For example, modelSets {(X, Spot)} leaves adder X with spot true and futures false, and
    /// every other adder unticked.
    /// </summary>
    private void SyncMultiAdders(List<WatchlistMultiAdderModel> multiAdders,
        HashSet<ExchangeAndMarketTypeKey> modelSets)
    {
        _multiAdderReactionEnabled = false;
        
        foreach (var multiAdder in multiAdders)
        {
            multiAdder.IsFuturesAdded = false;
            multiAdder.IsSpotAdded = false;
            
            var sets = modelSets
                .Where(s => s.ExchangeType == multiAdder.ExchangeType).ToList();

            // With no keys for this exchange, the flags stay false from the reset above.
            if (sets.Any())
            {
                multiAdder.IsSpotAdded = sets.Contains(new ExchangeAndMarketTypeKey(
                    multiAdder.ExchangeType, MarketType.Spot));
                multiAdder.IsFuturesAdded = sets.Contains(new ExchangeAndMarketTypeKey(
                    multiAdder.ExchangeType, MarketType.Futures));
            }
        }

        _multiAdderReactionEnabled = true;
    }

    /// <summary>
    /// Builds the adapter and option models, subscribes to adapter, manager, search and
    /// localization events, and creates the commands. No watchlist is active until Load, a command
    /// or a manager event sets one.
    /// </summary>
    public WatchlistViewModel(ILogger<SpreadsheetAdapter> adapterLogger,
        AppConfiguration appConfiguration,
        WatchlistManager watchlistManager,
        LinkingService linkingService,
        ExchangeInfoService exchangeInfoService,
        IPaywall paywall,
        TextSearchHelper textSearchHelper,
        IHandlingNotificationManager notificationManager,
        CursorNotificationManager cursorNotificationManager,
        IFundingService fundingService,
        InternalTabViewModel parentViewModel)
    {
        _watchlistManager = watchlistManager;
        _parentViewModel = parentViewModel;
        _linkingService = linkingService;
        _appConfiguration = appConfiguration;

        TextSearchHelper = textSearchHelper;
        NotificationManager = notificationManager;
        CursorNotificationManager = cursorNotificationManager;
        
        WatchlistAdapter = new WatchlistAdapter(adapterLogger, appConfiguration, notificationManager, cursorNotificationManager, fundingService);
        // Sorting and linking are wired as events. Symbol search, flag sort and ticker copy are
        // single delegate assignments, so each assignment replaces any earlier one.
        WatchlistAdapter.ApplySortByColumn += ApplySortByColumn;
        WatchlistAdapter.SetCurrencyPairToLink += SetCurrencyPairToLink;
        WatchlistAdapter.ToggleSymbolSearch = () => TextSearchHelper.IsSymbolSearchOpened = true;
        WatchlistAdapter.ToggleSortByFlag = ToggleSortByFlag;
        WatchlistAdapter.CopyTickerRequested = CopyTickerToClipboard;

        WatchlistModels = _watchlistManager.WatchlistModels;
        _watchlistManager.DefaultWatchlistsCreated += OnDefaultWatchlistsCreated;
        _watchlistManager.WatchlistsRemoved += OnWatchlistsRemoved;
        _watchlistManager.WatchlistsModelOnReset += WatchlistModelOnReset;
        
        foreach (var type in Enum.GetValues<WatchlistColumn>())
        {
            // Favorite is left out, so it never appears as a selectable column.
            if (type == WatchlistColumn.Favorite)
            {
                continue;
            }

            var model = new WatchlistColumnModel(type);
            Columns.Add(model);

            model.OnSelectionChanged += ColumnModelOnOnSelectionChanged;
        }

        foreach (var type in Enum.GetValues<WatchlistFilterTag>())
        {
            // Each filter model gets the paywall, and is marked paid when PaidFeaturesMapper says
            // so.
            var model = new WatchlistFilterModel(type, paywall)
            {
                IsPaidFeature = PaidFeaturesMapper.IsPaidFeature(type)
            };
            Filters.Add(model);

            model.OnSelectionChanged += FilterModelOnOnSelectionChanged;
        }

        foreach (var type in Enum.GetValues<WatchlistFilteringMode>())
        {
            var model = new WatchlistFilteringModeModel(type);
            FilteringModes.Add(model);
        }

        // Two separate sets of instances are built over the same exchanges, so staged ticks in
        // MultiAdders do not show up in FilteringMultiAdders.
        foreach (var exchangeType in ExchangeUtils.JalbeDexWatchlistSupportedExchanges)
        {
            var model = new WatchlistMultiAdderModel(exchangeType);
            MultiAdders.Add(model);
        }

        foreach (var exchangeType in ExchangeUtils.JalbeDexWatchlistSupportedExchanges)
        {
            var model = new WatchlistMultiAdderModel(exchangeType);
            FilteringMultiAdders.Add(model);
        }

        // Only the filtering adders react to ticks. The other list is read when
        // ApplyCurrencyPairAdders runs.
        foreach (var model in FilteringMultiAdders)
        {
            model.MarketTypeChanged += FilteringMultiAdderOnMarketTypeChanged;
        }
            
        // Defaults to the first mode in enum order, falling back to mode 0 if the list is empty,
        // so SyncActiveModel can read its Type before any watchlist is active.
        _currentFilteringMode = FilteringModes.FirstOrDefault() ?? new WatchlistFilteringModeModel(0);
        
        // The manager creates the watchlist on a thread-pool thread. Activation is sent back to
        // the main thread because the setter raises property changes and reinitializes the
        // control.
        AddWatchlistCommand = new AsyncRelayCommand(async () =>
        {
            await Task.Run(() =>
            {
                var newModel = _watchlistManager.AddNewEmptyWatchlist();
                Executor.UseMainThread(() =>
                {
                    ActiveWatchlistModel = newModel;
                });
            });
        });
        
        // Remove and Clear do nothing until a control is attached.
        RemoveWatchlistCommand = new AsyncRelayCommand(async () =>
        {
            if (_watchlistControl is null)
            {
                return;
            }

            await _watchlistManager.RemoveWatchlist(ActiveWatchlistModel);
        });
        
        ClearWatchlistCommand = new AsyncRelayCommand(async () =>
        {
            if (_watchlistControl is null)
            {
                return;
            }

            await _watchlistManager.ClearWatchlist(ActiveWatchlistModel);
        });
        
        // A null parameter is ignored, so the current watchlist stays active.
        SelectWatchlistCommand = new AsyncRelayCommand<WatchlistModel>(async (watchlistModel) =>
        {
            if (watchlistModel is not null)
            {
                ActiveWatchlistModel = watchlistModel;
            }
        });
        
        RenameWatchlistCommand = new RelayCommand(() => IsRenaming = true);
        // Needs both a group and a selected pair in the control, otherwise it does nothing.
        AddToGroupCommand = new RelayCommand<WatchlistGroupModel?>(group =>
        {
            if (group is null)
            {
                return;
            }

            var cp = _watchlistControl?.RefreshService.GetSelectedCurrencyPair();
            if (cp is null)
            {
                return;
            }
            
            _watchlistManager.AddCurrencyPairToGroup(cp, group);
        });
        // Moves every pair out of each group whose type is not None and into the None group. Both
        // loops enumerate ToList snapshots, because AddCurrencyPairToGroup is called while they
        // run. Without a None group, nothing moves.
        RemoveAllGroupsCommand = new RelayCommand(() =>
        {
            var currencyGroup = WatchlistGroupModels.FirstOrDefault(g => 
                g.Type == WatchlistGroupType.None);

            if (currencyGroup is null)
            {
                return;
            }
            
            foreach (var group in WatchlistGroupModels.ToList())
            {
                if (group.Type != WatchlistGroupType.None)
                {
                    foreach (var currencyPair in group.CurrencyPairs.ToList())
                    {
                        _watchlistManager.AddCurrencyPairToGroup(currencyPair, currencyGroup);
                    }
                }
            }
        });
        
        // The work runs on a thread-pool thread. When no pair is selected, no chart set opens.
        SetOfInstruments = new AsyncRelayCommand(async () =>
        {
            await Task.Run(() =>
            {
                // Opening a chart set needs a selected pair. It uses the layout PreferOrderBook and the
                // chart position from the workspace configuration.
                var baseCurrencyPair = _watchlistControl?.RefreshService.GetSelectedCurrencyPair();

                if (baseCurrencyPair is null)
                {
                    return;
                }

                var window = _parentViewModel.Parent;

                window.CreateSetOfInstruments(ControlsLayoutType.PreferOrderBook,
                    baseCurrencyPair, LinkedModel, null, true,
                    true, _parentViewModel.Parent.Parent.AppConfiguration
                                     .WorkspaceGenericConfiguration.ChartPosition);
            });
        });

        SetOfAllExchangesByPair = new AsyncRelayCommand(async () =>
        {
            await Task.Run(() =>
            {
                var baseCurrencyPair = _watchlistControl?.RefreshService.GetSelectedCurrencyPair();

                if (baseCurrencyPair is null)
                {
                    return;
                }

                // If no exchange lists the pair, no set is created.
                var exchanges = exchangeInfoService.GetAllExchangesByCurrencyPair(baseCurrencyPair);

                if (exchanges.Count == 0)
                {
                    return;
                }

                _parentViewModel.Parent.Parent.CreateSetOfAllExchangesByPair(
                    baseCurrencyPair.DisplaySymbol, exchanges);
            });
        });
        // Resets the staged MultiAdders from the active model, discarding ticks that were never
        // applied.
        SyncCurrencyPairAdders = new RelayCommand(() => 
            SyncMultiAdders(MultiAdders, ActiveWatchlistModel.EnabledExchangeAndMarketTypeKeys));
        // Collects the staged spot and futures keys, with the HashSet dropping duplicates, and
        // replaces the model's sources with them off the UI thread.
        ApplyCurrencyPairAdders = new AsyncRelayCommand(async () =>
        {
            var adders = new HashSet<ExchangeAndMarketTypeKey>();
            
            foreach (var multiAdder in MultiAdders)
            {
                if (multiAdder.IsSpotAdded)
                {
                    adders.Add(new ExchangeAndMarketTypeKey(multiAdder.ExchangeType, MarketType.Spot));
                }

                if (multiAdder.IsFuturesAdded)
                {
                    adders.Add(new ExchangeAndMarketTypeKey(multiAdder.ExchangeType, MarketType.Futures));
                }
            }
            
            await Task.Run(async () =>
            {
                await _watchlistManager.SwapAdders(
                    ActiveWatchlistModel, 
                    adders.ToList());
            });
        });
        // The lambda contains no await, so the paywall action runs synchronously when the command
        // executes.
        AccessDeniedCommand = new AsyncRelayCommand(async () =>
        {
            paywall.AccessDeniedAction();
        });

        L.LocalizationChanged += LOnLocalizationChanged;

        TextSearchHelper.SearchTextChanged += SearchTextChanged;
    }

    /// <summary>
    /// Passes the search text to the control. Before a control is attached, the text is dropped.
    /// </summary>
    private void SearchTextChanged(string search)
    {
        _watchlistControl?.RefreshService.RefreshSearchFilter(search);
    }
    
    /// <summary>
    /// Does nothing unless CopyTickerOnClick is enabled. Any exception from the clipboard or the
    /// notification is swallowed, so a failed copy shows no message.
    /// </summary>
    private void CopyTickerToClipboard(CurrencyPair currencyPair)
    {
        if (!_appConfiguration.WatchlistGenericConfiguration.CopyTickerOnClick)
        {
            return;
        }

        var ticker = currencyPair.DisplaySymbol;

        try
        {
            Clipboard.SetText(ticker);
        
            NotificationManager.ShowNotification(
                L.CopyTickerText,
                ticker,
                NotificationType.Information);
        }
        catch
        {
            //ignored
        }
    }
    
    /// <summary>
    /// When space is true, the pair comes from ForceSelectedCurrencyPair, otherwise from
    /// GetSelectedCurrencyPair. With no control or no pair, the link is left unchanged.
    /// </summary>
    private void SetCurrencyPairToLink(bool space)
    {
        if (_watchlistControl is null)
        {
            return;
        }

        var selectedCurrencyPair = space
            ? _watchlistControl.RefreshService.ForceSelectedCurrencyPair()
            : _watchlistControl.RefreshService.GetSelectedCurrencyPair();
        
        if (selectedCurrencyPair is null)
        {
            return;
        }

        ChangeLinkedModel(selectedCurrencyPair);
    }

    private void LOnLocalizationChanged()
    {
        _watchlistControl?.RefreshService.ApplyLocalizationChanged();
    }
    
    /// <summary>
    /// The tuple carries the column's current sort mode, and the click picks the next one. None and
    /// Ascending both lead to Descending, and Descending leads to Ascending. Column indexes outside
    /// WatchlistColumn are ignored. Only when a comparison exists does it sort and turn flag
    /// sorting off on both the model and the adapter.
    /// </summary>
    private void ApplySortByColumn((int  column, SpreadsheetSortMode mode) tuple)
    {
        if (!Enum.IsDefined(typeof(WatchlistColumn), tuple.column))
        {
            return;
        }

        var column = (WatchlistColumn)tuple.column;
        var mode = tuple.mode switch
        {
            SpreadsheetSortMode.None => SpreadsheetSortMode.Descending,
            SpreadsheetSortMode.Ascending => SpreadsheetSortMode.Descending,
            SpreadsheetSortMode.Descending => SpreadsheetSortMode.Ascending,
            _ => SpreadsheetSortMode.Descending,
        };

        if (WatchlistComparisons.TryGet(column, mode, WatchlistAdapter.FundingService, out var comparison))
        {
            _watchlistControl?.RefreshService.Sort(comparison, column, mode);

            _activeWatchlistModel.IsSortByFlagEnabled = false;
            WatchlistAdapter.IsSortByFlagActive = false;
        }
    }

    /// <summary>
    /// Flips flag sorting on the model, the adapter and the control together, so all three agree.
    /// </summary>
    private void ToggleSortByFlag()
    {
        if (_watchlistControl is null)
        {
            return;
        }

        var flag = !_activeWatchlistModel.IsSortByFlagEnabled;
        _activeWatchlistModel.IsSortByFlagEnabled = flag;
        WatchlistAdapter.IsSortByFlagActive = flag;
        
        _watchlistControl.RefreshService.SortByFlag(flag);
    }

    /// <summary>
    /// Makes a newly created default watchlist the active one on the main thread.
    /// </summary>
    private void OnDefaultWatchlistsCreated(WatchlistModel watchlistModel)
    {
        Executor.UseMainThread(() =>
        {
            ActiveWatchlistModel = watchlistModel;
        });
    }

    /// <summary>
    /// Only reacts when the active watchlist is the one removed. It then switches to the first
    /// remaining watchlist, or to a new empty one if none are left, so the panel always has an
    /// active model.
    /// </summary>
    private void OnWatchlistsRemoved(WatchlistModel watchlistModel)
    {
        Executor.UseMainThread(() =>
        {
            if (ActiveWatchlistModel == watchlistModel)
            {
                ActiveWatchlistModel = _watchlistManager.WatchlistModels.FirstOrDefault() 
                    ?? _watchlistManager.AddNewEmptyWatchlist();
            }
        });
    }

    /// <summary>
    /// A reset of the active model only resyncs the option models. It does not re-run
    /// InitializePlot.
    /// </summary>
    private void WatchlistModelOnReset(WatchlistModel watchlistModel)
    {
        Executor.UseMainThread(() =>
        {
            if (ActiveWatchlistModel == watchlistModel)
            {
                SyncActiveModel(watchlistModel);
            }
        });
    }

    public ICommand AddWatchlistCommand { get; }
    public ICommand RemoveWatchlistCommand { get; }
    public ICommand SelectWatchlistCommand { get; }
    public ICommand ClearWatchlistCommand { get; }
    public ICommand RenameWatchlistCommand { get; }
    public ICommand AddToGroupCommand { get; }
    public ICommand RemoveAllGroupsCommand { get; }
    public ICommand SetOfInstruments { get; }
    public ICommand SetOfAllExchangesByPair { get; }
    
    public ICommand SyncCurrencyPairAdders { get; } 
    public ICommand ApplyCurrencyPairAdders { get; }
    public ICommand AccessDeniedCommand { get; }
    
    /// <summary>
    /// Called with a control when the view attaches one, and with no argument from the
    /// ActiveWatchlistModel setter to reuse the stored control. It contains no await, so it
    /// completes synchronously. _previousWatchlistModel is updated last, because
    /// BeginUpdatingWatchlistIfNeeded needs the old value.
    /// </summary>
    public async Task InitializePlot(ISpreadsheetControl? spreadsheetControl = null)
    {
        if (spreadsheetControl is IWatchlistControl control)
        {
            _watchlistControl = control;
        }

        if (_watchlistControl is null)
        {
            return;
        }

        _watchlistControl.Initialize();
        _watchlistControl.Reset();
        
        _watchlistControl.RefreshService.RefreshColumns(_activeWatchlistModel.Columns);
        WatchlistAdapter.IsSortByFlagActive = _activeWatchlistModel.IsSortByFlagEnabled;
        
        if (_activeWatchlistModel.IsSortByFlagEnabled)
        {
            _watchlistControl.RefreshService.SortByFlag(true);
        }
        
        _watchlistManager.BeginUpdatingWatchlistIfNeeded(
            _activeWatchlistModel,
            _previousWatchlistModel,
            _watchlistControl.RefreshService);

        _previousWatchlistModel = _activeWatchlistModel;
    }
    
    /// <summary>
    /// Restores the watchlist whose Id Save stored. If that Id is missing, it falls back to the
    /// first watchlist, or to a new empty one.
    /// </summary>
    public void Load()
    {
        var watchlistGuid = _parentViewModel.InternalTabSaveModel.ContentRelatedGuid;
        var watchlistModel = _watchlistManager.WatchlistModels.FirstOrDefault(m => m.Id == watchlistGuid);
        
        if (watchlistModel is null)
        {
            ActiveWatchlistModel = _watchlistManager.WatchlistModels.FirstOrDefault()
                ?? _watchlistManager.AddNewEmptyWatchlist();
        }
        else
        {
            ActiveWatchlistModel = watchlistModel;
        }
    }

    /// <summary>
    /// Requires an active watchlist, because it reads ActiveWatchlistModel.Id.
    /// </summary>
    public void Save()
    {
        _parentViewModel.InternalTabSaveModel.ContentRelatedGuid = ActiveWatchlistModel.Id;
    }

    /// <summary>
    /// The manager stops updating only if a control was attached, since updating begins in
    /// InitializePlot with that control's RefreshService.
    /// </summary>
    public override void Dispose()
    {
        TextSearchHelper.SearchTextChanged -= SearchTextChanged;

        foreach (var model in FilteringMultiAdders)
        {
            model.MarketTypeChanged -= FilteringMultiAdderOnMarketTypeChanged;
        }
        
        WatchlistAdapter.ApplySortByColumn -= ApplySortByColumn;
        WatchlistAdapter.SetCurrencyPairToLink -= SetCurrencyPairToLink;
        WatchlistAdapter.ToggleSortByFlag = null;
        WatchlistAdapter.CopyTickerRequested = null;
        _watchlistManager.DefaultWatchlistsCreated -= OnDefaultWatchlistsCreated;
        _watchlistManager.WatchlistsRemoved -= OnWatchlistsRemoved;
        _watchlistManager.WatchlistsModelOnReset -= WatchlistModelOnReset;
        L.LocalizationChanged -= LOnLocalizationChanged;
        
        if (_watchlistControl is not null)
        {
            _watchlistManager.StopUpdatingWatchlistIfNeeded(ActiveWatchlistModel, 
                _watchlistControl.RefreshService);
        }
        
        _watchlistControl?.Dispose();
    }
    
    public ObservableCollection<LinkedModel> LinkedModels => _linkingService.LinkedModels;
    /// <summary>
    /// Set by SetLink, and null when no linked model has the requested type.
    /// </summary>
    public LinkedModel? LinkedModel { get; set; }

    public void SetLink(LinkType linkType)
    {
        LinkedModel = LinkedModels.FirstOrDefault(m => m.LinkType == linkType);
    }
   
    
    private readonly LinkingService _linkingService;
  
    /// <summary>
    /// Called by SetCurrencyPairToLink, which passes the pair selected in the control.
    /// </summary>
    public void ChangeLinkedModel(CurrencyPair currencyPair)
    {
        // With no link chosen, links go to LinkType.Link1.
        var linkType = LinkedModel?.LinkType ?? LinkType.Link1;
        _linkingService.ChangeLinkedModel(linkType, currencyPair);
    }
}
