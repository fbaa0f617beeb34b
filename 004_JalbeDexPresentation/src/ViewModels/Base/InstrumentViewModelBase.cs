/*
 * Base view model for an instrument panel that holds one selected currency pair, resolves
 * requested pairs against exchange data and shares selections with linked panels. A pick in the
 * symbol search runs SetCurrencyPair, which resolves the input through GetValidCurrencyPair and
 * assigns SelectedCurrencyPair. The setter lets the subclass veto the change, runs its callback
 * and then publishes to the linking service. Resolution records the raw request, applies any
 * locked exchange or market type, and tries an exact lookup before an adjusted symbol. If both
 * fail, it yields the default sentinel, and a later exchange reload or LockedExchange change can
 * retry the request. The linking service calls back through SyncLinkedModel and ClearLinkedModel,
 * and Dispose detaches every subscription.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

using CommunityToolkit.Mvvm.Input;

using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Drawings;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeAvailability;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.SystemServices;
using JalbeDex.Presentation.ViewModels.Main;

namespace JalbeDex.Presentation.ViewModels.Base;

public abstract class InstrumentViewModelBase : DynamicLocalizedViewModelBase, ILinkable, IOneWayLinkable
{
    // 带有属性更改通知
    private CurrencyPair _selectedCurrencyPair = CurrencyPairDefaults.Instance;

    // 交易所信息提供器，用于获取支持的币对列表等
    protected readonly ExchangeInfoService ExchangeInfoService;

    // 交易所可用性服务，用于监控交易所可用性状态
    private readonly ExchangeAvailabilityService _exchangeAvailabilityService;

    // 父级视图模型引用，用于触发等操作
    protected readonly InternalTabViewModel Parent;

    // 绘图数据服务，用于报警等绘图相关数据
    protected readonly DrawingDataService DrawingDataService;

    // 当前请求的币对（用于退出价格缓存自动更新币对）
    public CurrencyPairKey? RequestedCurrencyPair { get; private set; }

    /// <summary>
    /// When set, this overrides _market in the MarketType getter and replaces the requested market
    /// type in GetValidCurrencyPair. TrySwapMarketType and TryLoadCurrencyPair set it, and
    /// SetCurrencyPair clears it.
    /// </summary>
    protected MarketType? LockedMarketType;

    // 市场类型
    private MarketType _market;
    /// <summary>
    /// Writes always go to _market, but while LockedMarketType has a value, reads return the locked
    /// value instead.
    /// </summary>
    public MarketType MarketType
    {
        get => LockedMarketType ?? _market;
        set => _market = value;
    }

    // 搜索助手实例
    public SymbolSearchHelper SymbolSearchHelper { get; }

    /// <summary>
    /// While the default sentinel is selected, the title falls back to the localized prompt instead
    /// of a symbol.
    /// </summary>
    [LocalizedProperty]
    public string SelectedCurrencyPairTitle =>
        SelectedCurrencyPair != CurrencyPairDefaults.Instance
            ? SelectedCurrencyPair.DisplaySymbol
            : L[TranslationKey.SelectCurrencyPair];

    // 当前选定或设置的货币对
    public CurrencyPair SelectedCurrencyPair
    {
        get => GetProperty(ref _selectedCurrencyPair);
        set
        {
            // The subclass can veto the change; if it does, the field, notifications and callback
            // are all left untouched.
            if (!CanChangeCurrencyPair(value))
            {
                return;
            }

            // This is captured before the assignment so the callback can tell when the selection
            // crosses between the sentinel and a real pair.
            bool isPreviousDefault = _selectedCurrencyPair == CurrencyPairDefaults.Instance;
            SetNotNullableProperty(ref _selectedCurrencyPair, value, () =>
            {
                OnSelectedCurrencyPairSetAction(value);

                bool isCurrentDefault = _selectedCurrencyPair == CurrencyPairDefaults.Instance;

                // 如果设置不为空币对，才会有交易模式，这只是为了让子类能更好使用，选择的货币对，无需检查是否时空的
                if (!isCurrentDefault)
                {
                    // The sentinel's market type is skipped, so clearing the pair keeps the last
                    // real market type for later lookups.
                    MarketType = _selectedCurrencyPair.MarketType;
                }

                if (isPreviousDefault != isCurrentDefault)
                {
                    // The remove command's can-execute depends only on whether a real pair is
                    // selected, so it is refreshed just on that transition, through
                    // Executor.UseMainThread.
                    Executor.UseMainThread(() => SymbolSearchHelper.RemoveCurrencyPairCommand.NotifyCanExecuteChanged());
                }
            });
        }
    }

    /// <summary>
    /// This writes the backing field directly and skips the veto, property notification, subclass
    /// callback and remove-command refresh.
    /// </summary>
    protected void SetCurrencyPairField(CurrencyPair currencyPair)
    {
        if (currencyPair != CurrencyPairDefaults.Instance)
        {
            MarketType = currencyPair.MarketType;
        }
        _selectedCurrencyPair = currencyPair;
    }

    // 更改当前货币对
    public void SetCurrencyPair(CurrencyPair currencyPair)
    {
        // Clearing the lock and the pending request first means the new pair is looked up with its
        // own market type. If the default sentinel is passed, no request is recorded, so a reload
        // cannot restore the old one.
        LockedMarketType = null;
        RequestedCurrencyPair = null;
        SelectedCurrencyPair = GetValidCurrencyPair(currencyPair);

        // The check is on the input, not the resolved pair, so a real pair that failed to resolve
        // is still published. Removal skips publishing because the remove command clears the link
        // itself.
        if (currencyPair != CurrencyPairDefaults.Instance)
        {
            ChangeLinkedModel(); // 选择币对后进行链接通信
        }
    }

    protected ICommand RemoveCurrencyPairCommand { get; set; }

    // 判断设置的值是否与当前一致
    protected abstract bool CanChangeCurrencyPair(CurrencyPair currencyPair);

    protected abstract void OnSelectedCurrencyPairSetAction(CurrencyPair currencyPair);

    protected abstract void UpdateTitle();

    public AnimationTriggerHelper AnimationTriggerHelper { get; }

    public InstrumentViewModelBase(ExchangeInfoService exchangeInfoService,
                                   LinkingService linkingService,
                                   ExchangeAvailabilityService exchangeAvailabilityService,
                                   SymbolSearchHelper symbolSearchHelper,
                                   InternalTabViewModel parent,
                                   DrawingDataService drawingDataService)
    {
        ExchangeInfoService = exchangeInfoService;
        _linkingService = linkingService;
        Parent = parent;
        SymbolSearchHelper = symbolSearchHelper;
        _exchangeAvailabilityService = exchangeAvailabilityService;
        DrawingDataService = drawingDataService;
        AnimationTriggerHelper = new AnimationTriggerHelper();

        _exchangeAvailabilityService.ExchangeReloadFinished += ExchangeReloadFinished;
        DrawingDataService.LevelTriggered += OnDrawingDataServiceLevelTriggered;

        SymbolSearchHelper.CurrencyPairClickedCommand = new RelayCommand<CurrencyPair>(currencyPairObject =>
        {
            // A null parameter, or one of another type, is ignored.
            if (currencyPairObject is not CurrencyPair newCurrencyPair)
            {
                return;
            }

            SetCurrencyPair(newCurrencyPair);
        });

        SymbolSearchHelper.RemoveCurrencyPairCommand = new RelayCommand<object>(_ =>
        {
            // The selection is reset before the link is cleared, so linked panels are not sent the
            // sentinel.
            SetCurrencyPair(CurrencyPairDefaults.Instance);
            _linkingService.ClearLinkedModel(this);
        }, _ => _selectedCurrencyPair != CurrencyPairDefaults.Instance);
    }

    private Task ExchangeReloadFinished(ExchangeAvailabilityModel eam)
    {
        // The retry only runs if the reloaded exchange is available, nothing is selected yet, a
        // request is pending and the reload is for that request's exchange.
        if (!eam.IsAvailable ||
           _selectedCurrencyPair != CurrencyPairDefaults.Instance ||
           RequestedCurrencyPair == null ||
           eam.ExchangeType != RequestedCurrencyPair.Value.ExchangeType)
        {
            return Task.CompletedTask;
        }

        CurrencyPairKey requestedCurrencyPair = RequestedCurrencyPair.Value;
        CurrencyPair currencyPair = GetValidCurrencyPair(requestedCurrencyPair.Symbol,
                                                               requestedCurrencyPair.ExchangeType,
                                                               requestedCurrencyPair.MarketType);
        // If the lookup still fails, the selection stays on the sentinel and the request stays
        // pending for the next reload.
        if (currencyPair != CurrencyPairDefaults.Instance)
        {
            SelectedCurrencyPair = currencyPair;
        }

        return Task.CompletedTask;
    }

    private void OnDrawingDataServiceLevelTriggered
        (object? sender, (CurrencyPair CurrencyPair, IReadOnlyList<GenericLevel> Levels, bool NeedsAnimation, bool NeedsApplicationTrigger, int Id) args)
    {
        // Events for other pairs are ignored. The animation and the parent notification are
        // decided independently by their flags.
        if (!Equals(args.CurrencyPair, SelectedCurrencyPair))
        {
            return;
        }

        if (args.NeedsAnimation)
        {
            AnimationTriggerHelper.Trigger(args.Id);
        }

        if (args.NeedsApplicationTrigger)
        {
            Parent.LevelTriggered(args.Id);
        }
    }

    #region 通信部分

    protected readonly LinkingService _linkingService;

    private LinkedModel? _linkedModel;

    public LinkedModel? LinkedModel
    {
        get => _linkedModel;
        set => SetProperty(ref _linkedModel, value);
    }

    public event EventHandler<EventArgs>? InvalidLinkedPairEvent;

    public void SetLink(LinkType linkType)
    {
        // LinkType.None unsubscribes, and only then is the title refreshed. Any other value
        // subscribes with that link type.
        if (linkType == LinkType.None)
        {
            _linkingService.Unsubscribe(this);
        }
        else
        {
            _linkingService.SubscribeToUpdates(this, linkType);
        }

        // 只有撤销链接时，才会进行Title更新（ChangeLinkedModel并不会进行变更）
        if (linkType == LinkType.None)
        {
            UpdateTitle();
        }
    }

    // 更新链接属性，如果数据变更则进行通信
    public void ChangeLinkedModel()
    {
        _linkingService.ChangeLinkedModel(this);
    }

    public void ChangeAutoLinkedModel()
    {
        _linkingService.ChangeAutoLinkedModel(this);
    }

    // 当通知被触发，来自链接服务，防止通信循环，不能访问链接服务数据
    public void SyncLinkedModel(LinkedModel lm)
    {
        // Nothing is published back here, which avoids an echo loop. The pair is resolved against
        // this panel's own locks.
        LinkedModel = lm;

        SelectedCurrencyPair = GetValidCurrencyPair(lm);

        UpdateTitle();
    }
    public void ClearLinkedModel(LinkedModel lm)
    {
        LinkedModel = lm;
        // Dropping the pending request stops a later exchange reload from reselecting the cleared
        // pair.
        RequestedCurrencyPair = null;

        SelectedCurrencyPair = CurrencyPairDefaults.Instance;

        UpdateTitle();
    }

    public ObservableCollection<LinkedModel> LinkedModels => _linkingService.LinkedModels;

    #endregion


    #region 货币对部分

    // 货币对
    protected CurrencyPair GetValidCurrencyPair(CurrencyPair currencyPair)
    {
        // The sentinel passes through without a lookup and without changing RequestedCurrencyPair.
        if (Equals(currencyPair, CurrencyPairDefaults.Instance))
        {
            return currencyPair;
        }

        return GetValidCurrencyPair(currencyPair.DisplaySymbol, currencyPair.ExchangeType, currencyPair.MarketType);
    }

    private CurrencyPair GetValidCurrencyPair(LinkedModel? lm)
    {
        // If the linked model lacks a symbol or exchange, the current selection is kept unchanged.
        if (lm?.DisplaySymbol == null
            || lm.ExchangeType == null)
        {
            return SelectedCurrencyPair;
        }

        // 避免一直将现货挂起
        MarketType marketType = _selectedCurrencyPair == CurrencyPairDefaults.Instance
                                ? MarketType
                                : _selectedCurrencyPair.MarketType;

        return GetValidCurrencyPair(lm.DisplaySymbol, lm.ExchangeType.Value, marketType);
    }

    // 避免直接使用Model的值，因为它只是输入的值，无法表达是否存在这个币对
    protected CurrencyPair GetValidCurrencyPair(string displaySymbol, CommonExchangeType exchangeType, MarketType marketType)
    {
        // The request is stored with the caller's values, before the locks are applied, so a later
        // LockedExchange change or reload can rebuild it from the original input.
        RequestedCurrencyPair = new CurrencyPairKey(displaySymbol, exchangeType, marketType);

        // 只有不为空的时候才填充
        exchangeType = _lockedExchange ?? exchangeType;
        if (LockedMarketType != null)
        {
            marketType = LockedMarketType.Value;
        }

        CurrencyPair? cachedCurrencyPair
            = ExchangeInfoService.GetCurrencyPairByDisplaySymbol(displaySymbol, exchangeType, marketType);
        if (cachedCurrencyPair != null)
        {
            return cachedCurrencyPair;
        }

        // The fallback retries with the transformed symbol: for Spot, "1000XYZ" becomes "XYZ", and
        // for Futures, "XYZ" becomes "1000XYZ".
        string adjustedSymbol = AdjustSymbol(displaySymbol, marketType);

        cachedCurrencyPair = ExchangeInfoService.GetCurrencyPairByDisplaySymbol(adjustedSymbol, exchangeType, marketType);
        if (cachedCurrencyPair != null)
        {
            return cachedCurrencyPair;
        }

        // RequestedCurrencyPair remains set here, which is what lets ExchangeReloadFinished retry
        // later.
        return CurrencyPairDefaults.Instance;
    }

    public void TrySwapMarketType()
    {
        // 未找到时仍将展示按钮
        LockedMarketType = MarketType == MarketType.Spot ? MarketType.Futures : MarketType.Spot;

        if (_selectedCurrencyPair == CurrencyPairDefaults.Instance) //其他展示在别处要处理
        {
            UpdateTitle();
        }

        // The search helper receives this panel after the lock is in place, so it sees the new
        // market type.
        SymbolSearchHelper.TrySwapMarketType(this);
    }

    #endregion


    #region 锁定交易所部分

    private CommonExchangeType? _lockedExchange;

    public CommonExchangeType? LockedExchange
    {
        get => _lockedExchange;
        // Changing the lock re-resolves from the linked model if one is set, otherwise from the
        // pending request.
        set => SetProperty(ref _lockedExchange, value, () =>
        {
            SymbolSearchHelper.SetLockedExchange(value);

            if (_linkedModel != null)
            {
                SelectedCurrencyPair = GetValidCurrencyPair(_linkedModel);
            }
            else
            {
                // 不能使用CurrencyPair，他基于原始输入，为了支持锁定有交易所的情况，必须使用Model
                if (!RequestedCurrencyPair.HasValue || !_lockedExchange.HasValue)
                {
                    return;
                }

                CurrencyPairKey requestedCurrencyPair = RequestedCurrencyPair.Value;

                SelectedCurrencyPair = GetValidCurrencyPair(requestedCurrencyPair.Symbol,
                                                                            _lockedExchange.Value,
                                                                            requestedCurrencyPair.MarketType);
            }
        });
    }

    // 当子类从数据库或通信设置源交易所时，确保频道搜索助手同时更改
    protected void SetLockedExchangeField(CommonExchangeType? exchangeType)
    {
        _lockedExchange = exchangeType;
        SymbolSearchHelper.SetLockedExchange(exchangeType);
    }

    #endregion

    /// <summary>
    /// For Spot, Replace removes every "1000" in the symbol, not only a leading one. For Futures,
    /// the prefix is added unconditionally.
    /// </summary>
    private string AdjustSymbol(string symbol, MarketType marketType) =>
        marketType switch
        {
            MarketType.Spot => symbol.Replace("1000", ""),
            MarketType.Futures => "1000" + symbol,
            _ => symbol
        };

    // 子类使用的加载方法，确保币对也经过验证，布局相关属性加载后调用
    protected bool TryLoadCurrencyPair(CurrencyPairBase? loadedCurrencyPair, out CurrencyPair currencyPair)
    {
        currencyPair = loadedCurrencyPair != null ?
            GetValidCurrencyPair(loadedCurrencyPair.Symbol, loadedCurrencyPair.ExchangeType, loadedCurrencyPair.MarketType)
            : CurrencyPairDefaults.Instance;

        bool currencyPairNotNothingMatchesInSave = currencyPair != CurrencyPairDefaults.Instance;

        if (loadedCurrencyPair is not null)
        {
            LockedMarketType = loadedCurrencyPair.MarketType;
        }

        // This returns true only when the saved pair resolved to a real pair. It also returns
        // false when nothing was saved.
        return currencyPairNotNothingMatchesInSave;
    }

    /// <summary>
    /// The event handlers and the link subscription are removed, and the search helper is disposed
    /// before the base class disposes.
    /// </summary>
    public override void Dispose()
    {
        _exchangeAvailabilityService.ExchangeReloadFinished -= ExchangeReloadFinished;
        DrawingDataService.LevelTriggered -= OnDrawingDataServiceLevelTriggered;
        _linkingService.Unsubscribe(this);
        SymbolSearchHelper.Dispose();
        base.Dispose();
    }
}
