/*
 * Feeds the status bar's session summary: profit and loss from the trade service's cumulative
 * asset, and the combined count of open positions and orders. What is shown, and in which form,
 * follows the appearance configuration's CurrentSessionStatusMode. HandleSessionStatusMode runs at
 * startup and on every change of that mode. For visible modes it attaches the localization, profit
 * and collection handlers, and for Disabled it detaches them. The order and position collections
 * are obtained through Executor.AvoidMainThread, and the first HandleSessionStatusMode call runs
 * inside that same callback after both collections are assigned. The class also owns a
 * ClockViewModel and a command that adds an overlay clock.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Appearance;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Services;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading;
using JalbeDex.Presentation.SystemSpecific;
using JalbeDex.Presentation.ViewModels.Base;

namespace JalbeDex.Presentation.ViewModels.Main.Widgets;

public class SessionStatusViewModel : ViewModelBase
{
    public bool IsSessionStatusVisible
    {
        get => _isSessionStatusVisible;
        set => SetProperty(ref _isSessionStatusVisible, value);
    }

    public string TotalProfitText
    {
        get => _totalProfitText;
        set => SetProperty(ref _totalProfitText, value);
    }
    
    public decimal TotalProfit
    {
        get => _totalProfit;
        set => SetProperty(ref _totalProfit, value);
    }

    public string TotalOrdersText
    {
        get => _totalOrdersText;
        set => SetProperty(ref _totalOrdersText, value);
    }

    public ClockViewModel Clock { get; init; }

    public ICommand AddOverlayClockCommand { get; }

    public string AddOverlayClockToolTipText => L.Instance[TranslationKey.AddOverlayClock];

    private bool _isSessionStatusVisible;
    private string _totalProfitText = string.Empty;
    private decimal _totalProfit;
    private string _totalOrdersText = string.Empty;

    private readonly TradeService _tradeService;
    private readonly AppearanceGenericConfiguration _appearanceGenericConfiguration;
    private readonly CumulativeAsset _cumulativeAsset;
    /// <summary>
    /// These are assigned inside the AvoidMainThread callback, not in the constructor body;
    /// SetTotalOrders reads their Count, so it depends on them being set first.
    /// </summary>
    private ReadOnlyObservableCollection<Order> _orders;
    private ReadOnlyObservableCollection<Position> _positions;

    public SessionStatusViewModel(
        TradeService tradeService,
        AppConfiguration appConfiguration,
        OverlayClocksManager overlayClocksManager)
    {
        _tradeService = tradeService;
        _appearanceGenericConfiguration = appConfiguration.AppearanceGenericConfiguration;

        // This lambda is never removed and reacts only to changes of CurrentSessionStatusMode.
        _appearanceGenericConfiguration
            .PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(AppearanceGenericConfiguration.CurrentSessionStatusMode))
                {
                    HandleSessionStatusMode();
                }
            };

        _cumulativeAsset = tradeService.CumulativeAsset;

        Executor
            .AvoidMainThread(() =>
            {
                _orders = tradeService.Orders.SubscribeAndGetObservableCollection();
                _positions = tradeService.Positions.SubscribeAndGetObservableCollection();

                // This is called after both collections exist, so the first SetTotalOrders has
                // something to count.
                HandleSessionStatusMode();

                return Task.CompletedTask;
            });

        Clock = new ClockViewModel(appConfiguration.TimeConfiguration);

        // Each execution asks the overlay clocks manager for one more clock; the command has no
        // can-execute condition.
        AddOverlayClockCommand = new RelayCommand(() => overlayClocksManager.AddClock());
    }

    private void HandleSessionStatusMode()
    {
        // When the mode is Disabled, all handlers are removed so that hidden state does not keep
        // recalculating.
        if (_appearanceGenericConfiguration.CurrentSessionStatusMode.Mode == SessionStatusMode.Disabled)
        {
            L.LocalizationChanged -= LOnLocalizationChanged;
            _cumulativeAsset.PropertyChanged -= CumulativeAssetOnPropertyChanged;
            
            Executor
                .AvoidMainThread(() =>
                {
                    _tradeService.Orders.UnsubscribeObservableCollection(OrdersOnCollectionChanged);
                    _tradeService.Positions.UnsubscribeObservableCollection(PositionsOnCollectionChanged);

                    return Task.CompletedTask;
                });

            IsSessionStatusVisible = false;

            return;
        }

        // Localization changes matter because the labelled form is built from L.PositionsText and
        // L.OrdersText.
        L.LocalizationChanged += LOnLocalizationChanged;
        _cumulativeAsset.PropertyChanged += CumulativeAssetOnPropertyChanged;

        Executor
            .AvoidMainThread(() =>
            {
                _tradeService.Orders.SubscribeAndGetObservableCollection(OrdersOnCollectionChanged);
                _tradeService.Positions.SubscribeAndGetObservableCollection(PositionsOnCollectionChanged);

                return Task.CompletedTask;
            });

        // Passing initial: true makes a zero profit show the bare label "PNL" instead of "PNL:
        // 0$".
        SetTotalProfit(initial: true);
        SetTotalOrders();

        IsSessionStatusVisible = true;
    }

    private void SetTotalOrders()
    {
        // Positions and orders are summed, so 3 open positions and 2 orders give "5".
        var totalOrders = (_positions.Count + _orders.Count).ToString();

        // NumbersOnly shows just the count; other modes put the first element of L.PositionsText
        // and L.OrdersText, separated by a slash, before it.
        TotalOrdersText = _appearanceGenericConfiguration.CurrentSessionStatusMode.Mode == SessionStatusMode.NumbersOnly
            ? totalOrders
            : $"{L.PositionsText[0]}/{L.OrdersText[0]} {totalOrders}";
    }

    private void SetTotalProfit(bool initial = false)
    {
        var totalProfit = _cumulativeAsset.TotalProfit;

        // Zero is formatted as "0$" in NumbersOnly mode; otherwise it is "PNL" on the initial call
        // and "PNL: 0$" after that.
        if (totalProfit == 0)
        {
            TotalProfitText = _appearanceGenericConfiguration.CurrentSessionStatusMode.Mode == SessionStatusMode.NumbersOnly
                ? "0$"
                : initial
                    ? "PNL"
                    : "PNL: 0$";
            
            return;
        }
        
        var absoluteProfit = Math.Abs(totalProfit);

        // Precision drops as the amount grows: below 10 keeps 2 decimals, 10 to under 100 keeps 1,
        // and 100 or more keeps none. For example, 12.345 becomes 12.3 and -0.456 becomes -0.46.
        var decimals = absoluteProfit switch
        {
            >= 100m => 0,
            >= 10m => 1,
            _ => 2
        };

        totalProfit = Math.Round(totalProfit, decimals);
        TotalProfit = totalProfit;

        // This is measured after rounding, so 999.6, which rounds to 1000, also takes the K form.
        var absoluteRounded = Math.Abs(totalProfit);

        // Thousands are shown as K with one decimal: 1234.56 rounds to 1235, then 1.235 rounds to
        // 1.2, which gives "1.2K".
        var formatted = absoluteRounded >= 1_000m
            ? $"{Math.Round(totalProfit / 1_000m, 1).ToString(CultureInfo.InvariantCulture)}K"
            : totalProfit.ToString(CultureInfo.InvariantCulture);

        // A non-zero amount reads "PNL 1.2K$" outside NumbersOnly mode and "1.2K$" within it.
        TotalProfitText = _appearanceGenericConfiguration.CurrentSessionStatusMode.Mode == SessionStatusMode.NumbersOnly
            ? $"{formatted}$"
            : $"PNL {formatted}$";
    }

    private void LOnLocalizationChanged()
    {
        SetTotalOrders();
    }

    private void PositionsOnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        SetTotalOrders();
    }

    private void OrdersOnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        SetTotalOrders();
    }

    private void CumulativeAssetOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only TotalProfit changes reformat the text; other cumulative-asset properties are
        // ignored.
        if (e.PropertyName == nameof(CumulativeAsset.TotalProfit))
        {
            SetTotalProfit();
        }
    }

    /// <summary>
    /// The clock is created by this view model, so it is disposed here before the base class cleans
    /// up.
    /// </summary>
    public override void Dispose()
    {
        Clock.Dispose();

        base.Dispose();
    }
}
