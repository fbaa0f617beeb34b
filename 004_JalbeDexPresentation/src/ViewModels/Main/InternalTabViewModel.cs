using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Primitives.Enums.Application;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Interfaces.State;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.SessionState;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.Presentation.Commands;
using JalbeDex.Presentation.State.Navigators;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.ViewModels.Main.WorkspaceSidePanel;
using JalbeDex.Presentation.ViewModels.OrderBook;
using JalbeDex.Presentation.ViewModels.Paywall;
using JalbeDex.Presentation.ViewModels.Screener;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace JalbeDex.Presentation.ViewModels.Main;
/// <summary>
/// Models each opened virtual tab. Tracks statistics about the tab as well as managing the state of 
/// the inner content of the tab.
/// </summary>
public class InternalTabViewModel : DynamicLocalizedViewModelBase, ISavableViewModel
{
#pragma warning restore SA1600 // Elements should be documented
    private readonly IHandlingNotificationManager _notificationManager;
    private readonly AppConfiguration _appConfiguration;
    private InternalTabSaveModel _internalTabSaveModel;
    private readonly ILocalNavigator _localNavigator;
    private readonly Lazy<ChartViewModel> _chartViewModel;
    private readonly Lazy<OrderBookViewModel> _orderBookViewModel;
    private readonly Lazy<WatchlistViewModel> _watchlistViewModel;
    private readonly Lazy<WalletViewModel> _walletViewModel;
    private readonly Lazy<PositionsViewModel> _positionsViewModel;
    private readonly Lazy<OrdersViewModel> _ordersViewModel;
    private readonly Lazy<ScreenerViewModel> _screenerViewModel;
    private readonly Lazy<AlertViewModel> _alertViewModel;
    private readonly Lazy<PaidFeatureViewModel> _restrictableViewModel;
    /// <summary>
    /// Unique identifier of this tab.
    /// </summary>
    public readonly Guid Guid;
    /// <summary>
    /// The workspace tab that contains this tab.
    /// </summary>
    public WorkspaceTabViewModel Parent { get; }

    /// <summary>
    /// The identifier used by AvalonDock and its bindings.
    /// </summary>
    public string ContentId { get; set; }

    public InternalTabContentType TabContentType { get; set; }
    public InternalTabType TabType { get; set; }

    /// <summary>
    /// Indicates whether this tab uses a pair selector menu.
    /// </summary>
    public bool IsPairSelectableTab => TabContentType switch
    {
        InternalTabContentType.Chart or InternalTabContentType.OrderBook => true,
        _ => false
    };
    public IFullScreenModeManager FullScreenModeManager => Parent.FullScreenModeManager;

    public InternalTabSaveModel InternalTabSaveModel
    {
        get => _internalTabSaveModel;
        private set
        {
            _internalTabSaveModel = value;
            ContentId = _internalTabSaveModel.Guid.ToString();
        }
    }

    /// <summary>
    /// The display title of this tab. Synchronized with the <see cref="TitleTranslationKey"/> property.
    /// </summary>
    [LocalizedProperty]
    public string Title
    {
        // A null _title means no pair-based title has been set, so the localized content name is
        // shown instead.
        get => _title ?? L[TitleTranslationKey];
        set
        {
            if (_title == value)
            {
                return;
            }
            _title = value;

            OnPropertyChanged(nameof(Title));
        }
    }
    private TranslationKey TitleTranslationKey
    {
        get => _titleTranslationKey;
        set
        {
            if (_titleTranslationKey == value)
            {
                return;
            }

            _titleTranslationKey = value;
            // Raises Title rather than this property because Title is the bound value and depends
            // on this key while _title is null.
            OnPropertyChanged(nameof(Title));
        }
    }
    /// <summary>
    /// The <see cref="ControlsLayoutType"/> of the current <see cref="CurrentContentViewModel"/>.
    /// Used to modify the base app layout.
    /// </summary>
    public ControlsLayoutType? ControlsLayoutType { get; set; }
    private void LocalNavigator_StateChanged()
    {
        OnPropertyChanged(nameof(CurrentViewModel));
    }

    /// <summary>
    /// The active internal document or tool content.
    /// </summary>
    public ViewModelBase CurrentContentViewModel { get; private set; }

    /// <summary>
    /// The displayed view model. Holds the <see cref="CurrentContentViewModel"/> wrapped in a restrictable view model,
    /// if the content of this tab is considered a paid feature.
    /// </summary>
    public ViewModelBase CurrentViewModel
    {
        get => _localNavigator.CurrentViewModel;
        set => _localNavigator.CurrentViewModel = value;
    }

    /// <summary>
    /// Closes this virtual tab.
    /// </summary>
    public ICommand CloseCommand { get; }

    /// <summary>
    /// Copies the selected ticker, to the clipboard.
    /// </summary>
    public ICommand CopyTickerCommand { get; }

    /// <summary>
    /// Exchanges this tab can be locked to.
    /// </summary>
    public ObservableCollection<LockedExchangeModel> LockedExchanges { get; } = [];

    /// <summary>
    /// Configures the exchange type of this tab, or the selected coin pair.
    /// </summary>
    public CommonExchangeType? ExchangeType
    {
        get => _exchangeType;
        set => SetProperty(ref _exchangeType, value);
    }

    /// <summary>
    /// Configures the exchange type of this tab. When clicked, all <see cref="ILinkable"/> objects linked
    /// begin requesting candle data from a locked <see cref="ExchangeType"/> exchange.
    /// </summary>
    public LockedExchangeModel LockedExchange
    {
        get => _lockedExchange;
        // The callback runs only when the value changes, and assumes a non-null model whenever
        // content is linkable.
        set => SetProperty(ref _lockedExchange, value, () =>
        {
            if (_linkable == null)
            {
                return;
            }

            _linkable.LockedExchange = value.LockedExchange;
            SetExchangeName(_linkable);
        });
    }


    public bool HasLockedExchange
    {
        get => _hasLockedExchange;
        set => SetProperty(ref _hasLockedExchange, value);
    }

    private string _linkedMarketTypeName = string.Empty;
    /// <summary>
    /// The name of the market type.
    /// </summary>
    public string LinkedMarketTypeName
    {
        get => _linkedMarketTypeName;
        set => SetProperty(ref _linkedMarketTypeName, value);
    }

    public bool HasMarketType
    {
        get => _hasMarketType;
        set => SetProperty(ref _hasMarketType, value);
    }

    /// <summary>
    /// Determines the market type of this tab. When clicked, all <see cref="ILinkable"/> objects linked swaps
    /// the market type of the chart they're linked to. See: <see cref="CurrencyPair.MarketType"/>
    /// </summary>
    public ICommand TrySwapMarketTypeCommand { get; }
    /// <summary>
    /// Configures the link type that can be used by this tab. Can only be set to one <see cref="LinkType"/> at any given time.
    /// </summary>
    public LinkedModel LinkedModel
    {
        get => _linkedModel;
        set => SetProperty(ref _linkedModel, value, () =>
        {
            // Only the link type is passed on; with no linkable content the change is stored for
            // saving alone.
            _oneWayLinkable?.SetLink(_linkedModel.LinkType);
        });
    }

    /// <summary>
    /// Each content type sets its title key and content view model; only chart, order book and
    /// watchlist are linkable. A content type with no matching case leaves CurrentContentViewModel
    /// unset.
    /// </summary>
    private void SwitchCurrentViewModel()
    {
        switch (TabContentType)
        {
            case InternalTabContentType.Chart:
                TitleTranslationKey = TranslationKey.Chart;
                var chartViewModel = _chartViewModel.Value;
                CurrentContentViewModel = chartViewModel;
                InitializeLinkable(chartViewModel);
                break;
            case InternalTabContentType.OrderBook:
                TitleTranslationKey = TranslationKey.Orderbook;
                var orderBookViewModel = _orderBookViewModel.Value;
                CurrentContentViewModel = orderBookViewModel;
                InitializeLinkable(orderBookViewModel);
                break;
            case InternalTabContentType.Watchlist:
                TitleTranslationKey = TranslationKey.Watchlist;
                var watchlistViewModel = _watchlistViewModel.Value;
                CurrentContentViewModel = _watchlistViewModel.Value;
                InitializeLinkable(watchlistViewModel);
                break;
            case InternalTabContentType.Assets:
                TitleTranslationKey = TranslationKey.Assets;
                CurrentContentViewModel = _walletViewModel.Value;
                break;
            case InternalTabContentType.Positions:
                TitleTranslationKey = TranslationKey.Positions;
                CurrentContentViewModel = _positionsViewModel.Value;
                break;
            case InternalTabContentType.Orders:
                TitleTranslationKey = TranslationKey.Orders;
                CurrentContentViewModel = _ordersViewModel.Value;
                break;
            case InternalTabContentType.Screener:
                TitleTranslationKey = TranslationKey.Screener;
                CurrentContentViewModel = _screenerViewModel.Value;
                break;
            case InternalTabContentType.Alert:
                TitleTranslationKey = TranslationKey.Alerts;
                CurrentContentViewModel = _alertViewModel.Value;
                break;
        }

        // Paid features are shown through the paywall view model, which holds the real content as
        // its active view model; CurrentContentViewModel always stays the unwrapped content.
        if (PaidFeaturesMapper.IsPaidFeature(TabContentType))
        {
            var restrictableViewModel = _restrictableViewModel.Value;
            restrictableViewModel.ActiveViewModel = CurrentContentViewModel;
            CurrentViewModel = restrictableViewModel;
            return;
        }

        CurrentViewModel = CurrentContentViewModel;
    }

    private LockedExchangeModel _lockedExchange;
    private CommonExchangeType? _exchangeType;
    private string _title;
    private TranslationKey _titleTranslationKey;
    private LinkedModel _linkedModel;
    private bool _isLinkable;
    private bool _isExchangeLockable;
    private bool _hasLockedExchange;
    private bool _hasMarketType;
    private ILinkable _linkable;
    private IOneWayLinkable _oneWayLinkable;

    /// <summary>
    /// Prepares the lazily created content view models and commands of this tab, then loads its saved state.
    /// </summary>
    public InternalTabViewModel(ILogger<InternalTabViewModel> logger,
        ILocalNavigator localNavigator,
        CreateChildViewModel<ChartViewModel, InternalTabViewModel> createChartViewModel,
        CreateChildViewModel<OrderBookViewModel, InternalTabViewModel> createOrderBookViewModel,
        CreateChildViewModel<WatchlistViewModel, InternalTabViewModel> createWatchlistViewModel,
        CreateChildViewModel<WalletViewModel, InternalTabViewModel> createWalletViewModel,
        CreateChildViewModel<PositionsViewModel, InternalTabViewModel> createPositionsViewModel,
        CreateChildViewModel<OrdersViewModel, InternalTabViewModel> createOrdersViewModel,
        CreateChildViewModel<ScreenerViewModel, InternalTabViewModel> createScreenerViewModel,
        CreateChildViewModel<AlertViewModel, InternalTabViewModel> createAlertViewModel,
        CreateViewModel<PaidFeatureViewModel> createRestrictableViewModel,
        IHandlingNotificationManager notificationManager,
        AppConfiguration appConfiguration,
        WorkspaceTabViewModel parent,
        ApplicationStateSaveModel applicationStateSaveModel,
        Guid guid)
    {
        Guid = guid;

        _logger = logger;
        _localNavigator = localNavigator;
        _notificationManager = notificationManager;
        _appConfiguration = appConfiguration;
        _localNavigator.StateChanged += LocalNavigator_StateChanged;

        // Content view models are created only when first needed, so a tab builds only the one its
        // content type asks for.
        _chartViewModel = new Lazy<ChartViewModel>(() => createChartViewModel(this));
        _orderBookViewModel = new Lazy<OrderBookViewModel>(() => createOrderBookViewModel(this));
        _watchlistViewModel = new Lazy<WatchlistViewModel>(() => createWatchlistViewModel(this));
        _walletViewModel = new Lazy<WalletViewModel>(() => createWalletViewModel(this));
        _positionsViewModel = new Lazy<PositionsViewModel>(() => createPositionsViewModel(this));
        _ordersViewModel = new Lazy<OrdersViewModel>(() => createOrdersViewModel(this));
        _screenerViewModel = new Lazy<ScreenerViewModel>(() => createScreenerViewModel(this));
        _alertViewModel = new Lazy<AlertViewModel>(() => createAlertViewModel(this));
        _restrictableViewModel = new Lazy<PaidFeatureViewModel>(() => createRestrictableViewModel());
        Parent = parent;
        CloseCommand = new RelayCommand(_ => Close());
        CopyTickerCommand = new RelayCommand(_ => CopyTicker());
        TrySwapMarketTypeCommand = new RelayCommand(_ => _linkable?.TrySwapMarketType());
        // Load runs last because it reads Parent and the lazy factories, and it calls the
        // commands' targets through SwitchCurrentViewModel.
        Load(applicationStateSaveModel, guid);
    }

    /// <summary>
    /// Resolves the coin pair on linkable <see cref="UserControl"/>s, specified to ones that update
    /// the <see cref="TabContentType"/> to automatically select the correct <see cref="CurrencyPair"/>.
    /// </summary>
    /// <param name="linkable">The linkable object invoking this method.</param>
    /// <param name="interval">The current interval of the <paramref name="linkable"/> if applicable.</param>
    public void UpdateTitle(ILinkable linkable, Interval interval)
    {
        SetExchangeName(linkable);

        // While the default pair is shown, the title uses the requested symbol with a trailing "?"
        // to mark it as not yet resolved, for example "BTCUSDT • 1h ?"; with nothing requested,
        // Title is set to null so it falls back to the localized key.
        if (linkable.SelectedCurrencyPair == CurrencyPairDefaults.Instance)
        {
            if (linkable.RequestedCurrencyPair.HasValue)
            {
                Title = $"{linkable.RequestedCurrencyPair.Value.Symbol} • {interval.Value} ?";
            }
            else
            {
                Title = null;
            }
            // Only the first letter of the market type name is shown, so a market type named Spot
            // shows as "S".
            LinkedMarketTypeName = linkable.MarketType.ToString().First().ToString();
            return;
        }

        LinkedMarketTypeName = linkable.SelectedCurrencyPair.MarketType.ToString().First().ToString();
        Title = $"{linkable.SelectedCurrencyPair.DisplaySymbol} • {interval.Value}";
    }

    /// <summary>
    /// Resolves the coin pair on linkable <see cref="UserControl"/>s, specified to ones that do not update
    /// the <see cref="TabContentType"/> to automatically select the correct <see cref="CurrencyPair"/>.
    /// </summary>
    /// <param name="linkable">The linkable object invoking this method.</param>
    public void UpdateTitle(ILinkable linkable)
    {
        SetExchangeName(linkable);

        if (linkable.SelectedCurrencyPair == CurrencyPairDefaults.Instance)
        {
            if (linkable.RequestedCurrencyPair.HasValue)
            {
                Title = $"{linkable.RequestedCurrencyPair.Value.Symbol} ?";
            }
            else
            {
                Title = null;
            }

            LinkedMarketTypeName = linkable.MarketType.ToString().First().ToString();
            return;
        }

        LinkedMarketTypeName = linkable.SelectedCurrencyPair.MarketType.ToString().First().ToString();
        Title = $"{linkable.SelectedCurrencyPair.DisplaySymbol}";
    }

    /// <param name="count">The number of levels that have been triggered.</param>
    public void LevelTriggered(int count)
    {
        Parent.LevelTriggered(count);
    }

    /// <summary>
    /// Copies the name of the currently selected <see cref="CurrencyPair"/>, to the clipboard.
    /// </summary>
    private void CopyTicker()
    {
        if(_linkable == null)
        {
            return;
        }

        var currencyPair = _linkable.SelectedCurrencyPair;

        if (currencyPair == CurrencyPairDefaults.Instance)
        {
            return;
        }

        // Chart and order book read their own setting; every other content type always copies.
        if (!IsCopyTickerOnTabClickEnabled())
        {
            return;
        }

        var toCopy = currencyPair.DisplaySymbol;

#pragma warning disable CA1031 // Do not catch general exception types
        // The notification is shown only after the clipboard accepts the text; if the clipboard
        // call fails, the error is swallowed and no notification appears.
        try
        {
            Clipboard.SetText(toCopy);
            _notificationManager.ShowNotification(L.CopyTickerText, toCopy, NotificationType.Information);
        }
        catch
        {
            // Clipboard access may fail; copying is skipped silently.
        }
#pragma warning restore CA1031 // Do not catch general exception types
    }

    private bool IsCopyTickerOnTabClickEnabled()
    {
        // Content types other than chart and order book have no setting, so they default to true.
        return TabContentType switch
        {
            InternalTabContentType.Chart => _appConfiguration.ChartGenericConfiguration.CopyTickerOnTabClick,
            InternalTabContentType.OrderBook => _appConfiguration.OrderBookGenericConfiguration.CopyTickerOnTabClick,
            _ => true
        };
    }

    /// <summary>
    /// Removes this virtual tab from its parent workspace tab and disposes it.
    /// </summary>
    private async void Close()
    {
        // A tab whose type is neither Document nor Tool is removed from no collection but is still
        // disposed.
        switch (TabType)
        {
            case InternalTabType.Document:
                Parent.InternalDocuments.Remove(this);
                break;
            case InternalTabType.Tool:
                Parent.InternalTools.Remove(this);
                break;
            default:
                break;
        }

        Dispose();
    }

    /// <summary>
    /// Unsubscribes from the linked content, removes this <see cref="Guid"/> from the <see cref="FullScreenModeManager"/>
    /// and disposes the content of this tab.
    /// </summary>
    public override void Dispose()
    {
        // Both checks are needed because one-way linkable content sets IsLinkable without ever
        // assigning _linkable or subscribing to the event.
        if (IsLinkable && _linkable != null)
        {
            _linkable.InvalidLinkedPairEvent -= OnInvalidLinkedPair;
        }

        // Drops this tab's Guid from the full screen manager so a closed tab is not kept as a full
        // screen target.
        FullScreenModeManager?.RemoveFullscrennable(Guid);

        // When the content is wrapped in the paywall view model, both are disposed; when it is
        // shown directly the two references are equal and it is disposed only once, below.
        if (CurrentContentViewModel != CurrentViewModel)
        {
            CurrentContentViewModel.Dispose();
        }

        CurrentViewModel.Dispose();
        base.Dispose();
        _logger.LogInformation("InternalTabViewModel has been disposed.");
    }

    #region Features
    /// <summary>
    /// Determines if all linkable content contained in this tab is locked to a specified exchange type.
    /// </summary>
    public bool IsExchangeLockable
    {
        get => _isExchangeLockable;
        set => SetProperty(ref _isExchangeLockable, value);
    }
    /// <summary>
    /// Contains available link models with reference to specific <see cref="Style"/> key names.
    /// </summary>
    public ObservableCollection<LinkedModel> LinkedModels { get; private set; } = [];

    /// <summary>
    /// Determines if this tab can be linked to a <see cref="ChartViewModel"/>, and if so the available link options.
    /// </summary>
    public bool IsLinkable
    {
        get => _isLinkable;
        set => SetProperty(ref _isLinkable, value);
    }
    /// <summary>
    /// Chart and order book take this overload and gain exchange locking and a market type; each
    /// call adds another full set of exchange entries, so it is meant to run once per tab.
    /// </summary>
    private void InitializeLinkable(ILinkable linkable)
    {
        _linkable = linkable;
        // The same object serves as both the two-way and the one-way linkable, so link type
        // changes reach it through SetLink.
        _oneWayLinkable = linkable;
        LinkedModels = _oneWayLinkable.LinkedModels;
        if (_linkable.LinkedModels.FirstOrDefault() is LinkedModel linkedModel)
        {
            LinkedModel = linkedModel;
        }
        _linkable.InvalidLinkedPairEvent += OnInvalidLinkedPair;
        // The "None" entry must stay first: Load falls back to index 0 when no exchange matches.
        // Each exchange type then gets one locked entry.
        LockedExchanges.Add(new LockedExchangeModel { LockedExchange = null, Name = "None", IsLocked = false });
        foreach (CommonExchangeType exchange in Enum.GetValues<CommonExchangeType>())
        {
            LockedExchanges.Add(new LockedExchangeModel { LockedExchange = exchange, Name = exchange.ToString(), IsLocked = true });
        }

        IsLinkable = true;
        IsExchangeLockable = true;
        HasMarketType = true;
    }
    /// <summary>
    /// Watchlist content takes this overload: it can follow a link but has no exchange lock, market
    /// type, or invalid pair handling.
    /// </summary>
    private void InitializeLinkable(IOneWayLinkable linkable)
    {
        _oneWayLinkable = linkable;
        LinkedModels = _oneWayLinkable.LinkedModels;
        if (linkable.LinkedModels.FirstOrDefault() is LinkedModel linkedModel)
        {
            LinkedModel = linkedModel;
        }

        IsLinkable = true;
    }

    /// <summary>
    /// Automatically clears the link type to <see cref="LinkType.None"/>, when the requested coin pair is not supported by
    /// the requested <see cref="LockedExchange"/>.
    /// </summary>
    private void OnInvalidLinkedPair(object sender, EventArgs args)
    {
        if (_linkable != null)
        {
            // The message uses the market type of the pair selected at the moment the event is
            // raised.
            _notificationManager.ShowNotification("Link has been removed", LinkedModel.DisplaySymbol + " does not have an equivalent on the " + _linkable.SelectedCurrencyPair.MarketType.ToString().ToLower() + " market", NotificationType.Information);
        }

        // Only falls back when the first linked model is the None link type; otherwise the current
        // link is kept as it is.
        var linkedModel = LinkedModels.FirstOrDefault();
        if (linkedModel != null && linkedModel.LinkType == LinkType.None)
        {
            LinkedModel = linkedModel;
        }
    }
    #endregion

    #region Work in progress features
    /// <summary>
    /// When no real pair is selected, a requested pair without a lock shows the requested pair's
    /// exchange as unlocked; in every other case the lock value is shown, and that may be null.
    /// </summary>
    private void SetExchangeName(ILinkable linkable)
    {
        if (linkable.SelectedCurrencyPair == CurrencyPairDefaults.Instance)
        {
            if (linkable.LockedExchange is null && linkable.RequestedCurrencyPair.HasValue)
            {
                HasLockedExchange = false;
                ExchangeType = linkable.RequestedCurrencyPair.Value.ExchangeType;
                return;
            }
            HasLockedExchange = true;
            ExchangeType = linkable.LockedExchange;
            return;
        }

        // With a real pair selected, a lock overrides the pair's own exchange.
        if (linkable.LockedExchange.HasValue)
        {
            HasLockedExchange = true;
            ExchangeType = linkable.LockedExchange.Value;
            return;
        }

        HasLockedExchange = false;
        ExchangeType = linkable.SelectedCurrencyPair.ExchangeType;
    }
    #endregion

    /// <summary>
    /// Loads and configures items from <see cref="ApplicationStateSaveModel"/>.
    /// </summary>
    /// <param name="applicationStateSaveModel">A collection of types that represents application state as a POCO.</param>
    public void Load(ApplicationStateSaveModel applicationStateSaveModel, Guid guid)
    {
        ApplicationStateSaveModel = applicationStateSaveModel;

        // When no saved entry matches the guid, a fresh save model tied to the parent workspace
        // tab is used, so a new tab still gets a content type and tab type from its defaults.
        var savedInternalTabModel = applicationStateSaveModel.InternalTabSaveModels.Find(model => model.Guid == guid) ?? new InternalTabSaveModel(Parent.WorkspaceTabSaveModel.Guid);
        // Setting the save model also sets ContentId from the save model's Guid, which may differ
        // from the Guid passed in when the entry was freshly created.
        InternalTabSaveModel = savedInternalTabModel;

        TabContentType = InternalTabSaveModel.InternalTabContentType;
        TabType = savedInternalTabModel.InternalTabType;
        // Content must be chosen before the savable check below, because SwitchCurrentViewModel
        // creates the lazy content view model and wires up the linkable state that the rest of
        // Load reads.
        SwitchCurrentViewModel();

        // Content that is not savable returns here, so its link type and locked exchange are never
        // restored; Save skips them the same way.
        if (CurrentContentViewModel is not ISavableViewModel savableViewModel)
        {
            return;
        }

        // Load the ViewModel specific data
        savableViewModel.Load();

        if (!_isLinkable)
        {
            return;
        }

        if (_linkable != null)
        {
            // The backing field is set directly so the LockedExchange setter's callback does not
            // push the value back into the linkable it was just read from. An unmatched exchange
            // falls back to the "None" entry at index 0.
            _lockedExchange = LockedExchanges.FirstOrDefault(m => m.LockedExchange == _linkable.LockedExchange) ?? LockedExchanges[0];
            // Raised by hand because the backing field was assigned without the setter.
            OnPropertyChanged(nameof(LockedExchange));

            if (_lockedExchange.LockedExchange.HasValue)
            {
                ExchangeType = _lockedExchange.LockedExchange.Value;
            }

            if (CurrentContentViewModel is ChartViewModel chartViewModel)
            {
                UpdateTitle(_linkable, chartViewModel.SelectedInterval);
            }
            else
            {
                UpdateTitle(_linkable);
            }
        }

        // A saved LinkType of None is skipped, which leaves the first linked model chosen during
        // initialization in place.
        if (_oneWayLinkable != null && savedInternalTabModel.LinkType != LinkType.None)
        {
            var selectedLinkedModel = LinkedModels.FirstOrDefault(m => m.LinkType == savedInternalTabModel.LinkType);
            if (selectedLinkedModel != null)
            {
                LinkedModel = selectedLinkedModel;
            }
        }
    }

    /// <summary>
    /// Saves the state of this tab to <see cref="ApplicationStateSaveModel"/>.
    /// </summary>
    public void Save()
    {
        // The save model is added to the shared list before the savable check, so every tab
        // records its content and tab type even when its content has nothing of its own to save.
        ApplicationStateSaveModel.InternalTabSaveModels.Add(InternalTabSaveModel);

        if (CurrentContentViewModel is not ISavableViewModel savableViewModel)
        {
            return;
        }

        // Save the ViewModel specific data
        savableViewModel.Save();

        if (_isLinkable)
        {
            // Only linkable tabs write link state; a missing linked model is stored as
            // LinkType.None.
            InternalTabSaveModel.LinkType = _linkedModel?.LinkType ?? LinkType.None;
            InternalTabSaveModel.LockedExchange = _linkable?.LockedExchange;
        }
    }
}
