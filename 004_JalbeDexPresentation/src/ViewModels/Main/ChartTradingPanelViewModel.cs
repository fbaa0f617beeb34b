/*
 * Backs a chart-side order entry panel. It keeps the order form state (order type, prices, size,
 * leverage, TP/SL and reduce-only flags), derives display strings for approximate size, margin,
 * liquidation price and fee, and sends orders to TradeService on a background task. Prices come
 * from the selected pair on ChartViewModel or, failing that, from the chart plot's last OHLC
 * value; price picks from the chart go through the chart adapter, with callbacks marshalled back
 * to the main thread. Balance tracking watches the pair's quote asset (plus a BNFCR asset on
 * Binance), and leverage is kept in step with the selected pair's Leverage in both directions.
 * Form settings are saved to the app configuration as defaults, and Dispose removes every handler
 * the panel attaches.
 */
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Themes;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.Presentation.Commands;
using JalbeDex.Presentation.Controls.Chart.ChartPlot;
using JalbeDex.Presentation.ViewModels.Base;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;

namespace JalbeDex.Presentation.ViewModels.Main
{
    public sealed partial class ChartTradingPanelViewModel : ViewModelBase
    {
        /// <summary>
        /// Supplies the asset collection and open positions read here, and performs order
        /// placement, leverage refresh and leverage changes.
        /// </summary>
        private readonly TradeService _tradeService;
        /// <summary>
        /// Source of the selected pair, interval, chart plot and chart adapter; its PropertyChanged
        /// drives most of the recalculation in this class.
        /// </summary>
        private readonly ChartViewModel _chartViewModel;
        private readonly AppConfiguration _appConfiguration;
        /// <summary>
        /// Answers whether the selected pair's exchange is active and raises ActiveApiKeyChanged,
        /// which refreshes the connection indicator.
        /// </summary>
        private readonly ConnectionsConfigurationService _connectionsConfigurationService;

        private bool _isPanelOpen;
        /// <summary>
        /// Opening the panel fills Price and TriggerPrice from the chart's last price if they are
        /// still zero; closing it has no side effect.
        /// </summary>
        public bool IsPanelOpen
        {
            get => GetProperty(ref _isPanelOpen);
            set
            {
                SetProperty(ref _isPanelOpen, value,
                    () =>
                    {
                        if (value)
                            RefreshPriceFromMarket();
                    });
            }
        }

        private ChartTradingOrderType _orderType;
        /// <summary>
        /// Changing the type re-raises every property that depends on which price is used. It then
        /// seeds empty prices from the market for limit and conditional orders, and re-derives a
        /// percent-based Size, because in Lot units that depends on the reference price.
        /// </summary>
        public ChartTradingOrderType OrderType
        {
            get => GetProperty(ref _orderType);
            set
            {
                SetProperty(ref _orderType, value, () =>
                {
                    OnPropertyChanged(nameof(IsLimitOrder));
                    OnPropertyChanged(nameof(IsMarketOrder));
                    OnPropertyChanged(nameof(IsConditionalOrder));
                    OnPropertyChanged(nameof(IsLimitPriceVisible));
                    OnPropertyChanged(nameof(Total));
                    OnPropertyChanged(nameof(SizeApproxDisplay));
                    OnPropertyChanged(nameof(MarginCostDisplay));
                    OnPropertyChanged(nameof(LiquidationPriceDisplay));
                    OnPropertyChanged(nameof(FeeDisplay));

                    // Market orders use neither Price nor TriggerPrice, so nothing is seeded for
                    // them.
                    if (value != ChartTradingOrderType.Market)
                        RefreshPriceFromMarket();

                    RecomputeSizeFromPercent();
                });
            }
        }

        /// <summary>
        /// IsLimitOrder, IsMarketOrder and IsConditionalOrder serve as radio-button bindings.
        /// Setting one to false is ignored, so only the option set to true changes OrderType, and
        /// their change notifications come from the OrderType setter.
        /// </summary>
        public bool IsLimitOrder
        {
            get => OrderType == ChartTradingOrderType.Limit;
            set { if (value) OrderType = ChartTradingOrderType.Limit; }
        }

        public bool IsMarketOrder
        {
            get => OrderType == ChartTradingOrderType.Market;
            set { if (value) OrderType = ChartTradingOrderType.Market; }
        }

        public bool IsConditionalOrder
        {
            get => OrderType == ChartTradingOrderType.Conditional;
            set { if (value) OrderType = ChartTradingOrderType.Conditional; }
        }

        /// <summary>
        /// Defaults to true, so a conditional order is the limit variant until configuration or the
        /// user chooses otherwise.
        /// </summary>
        private bool _isConditionalLimit = true;
        public bool IsConditionalLimit
        {
            get => GetProperty(ref _isConditionalLimit);
            set
            {
                SetProperty(ref _isConditionalLimit, value, () =>
                {
                    OnPropertyChanged(nameof(IsConditionalMarket));
                    OnPropertyChanged(nameof(IsLimitPriceVisible));
                    OnPropertyChanged(nameof(Total));
                    OnPropertyChanged(nameof(SizeApproxDisplay));
                    OnPropertyChanged(nameof(MarginCostDisplay));
                    OnPropertyChanged(nameof(LiquidationPriceDisplay));
                    OnPropertyChanged(nameof(FeeDisplay));
                });
            }
        }

        /// <summary>
        /// Inverse view of IsConditionalLimit for a second radio button. It stores nothing itself
        /// and returns early when the value already matches, so a redundant set raises no
        /// notifications.
        /// </summary>
        public bool IsConditionalMarket
        {
            get => !IsConditionalLimit;
            set
            {
                if (IsConditionalLimit == !value)
                    return;
                IsConditionalLimit = !value;
            }
        }

        /// <summary>
        /// True for Limit, and for Conditional only in its limit variant, because a
        /// conditional-market order needs only the trigger price.
        /// </summary>
        public bool IsLimitPriceVisible =>
            OrderType == ChartTradingOrderType.Limit || (OrderType == ChartTradingOrderType.Conditional && IsConditionalLimit);

        /// <summary>
        /// When set, a limit order ignores Price and is priced from the market by
        /// ComputeInSpreadPrice. This is also why CanPlaceOrder accepts a zero Price in that case.
        /// </summary>
        private bool _isInSpread;
        public bool IsInSpread
        {
            get => GetProperty(ref _isInSpread);
            set => SetProperty(ref _isInSpread, value);
        }

        /// <summary>
        /// Each picking flag marks an active chart pick for one field and blocks a second pick for
        /// the same field until a price is stored or the pick is cancelled.
        /// </summary>
        private bool _isPickingPrice;
        public bool IsPickingPrice
        {
            get => GetProperty(ref _isPickingPrice);
            set => SetProperty(ref _isPickingPrice, value);
        }

        private bool _isPickingTriggerPrice;
        public bool IsPickingTriggerPrice
        {
            get => GetProperty(ref _isPickingTriggerPrice);
            set => SetProperty(ref _isPickingTriggerPrice, value);
        }

        private bool _isPickingTakeProfitPrice;
        public bool IsPickingTakeProfitPrice
        {
            get => GetProperty(ref _isPickingTakeProfitPrice);
            set => SetProperty(ref _isPickingTakeProfitPrice, value);
        }

        private bool _isPickingStopLossPrice;
        public bool IsPickingStopLossPrice
        {
            get => GetProperty(ref _isPickingStopLossPrice);
            set => SetProperty(ref _isPickingStopLossPrice, value);
        }

        /// <summary>
        /// The pick handlers ignore non-positive prices and leave the picking flag set in that
        /// case. A valid price is rounded to the pair's precision before it is stored, and only
        /// then is the flag cleared.
        /// </summary>
        public void OnPricePickedFromChart(decimal price)
        {
            if (price <= 0) return;
            Price = RoundToPairPrecision(price);
            IsPickingPrice = false;
        }

        public void OnTriggerPricePickedFromChart(decimal price)
        {
            if (price <= 0) return;
            TriggerPrice = RoundToPairPrecision(price);
            IsPickingTriggerPrice = false;
        }

        public void OnTakeProfitPickedFromChart(decimal price)
        {
            if (price <= 0) return;
            TakeProfitPrice = RoundToPairPrecision(price);
            IsPickingTakeProfitPrice = false;
        }

        public void OnStopLossPickedFromChart(decimal price)
        {
            if (price <= 0) return;
            StopLossPrice = RoundToPairPrecision(price);
            IsPickingStopLossPrice = false;
        }

        /// <summary>
        /// With no pair selected (the defaults instance), the price is returned unchanged.
        /// Otherwise it is rounded to the number of decimals from GetPairPricePrecision, which is
        /// between 0 and 8.
        /// </summary>
        private decimal RoundToPairPrecision(decimal price)
        {
            var pair = _chartViewModel.SelectedCurrencyPair;
            if (pair == CurrencyPairDefaults.Instance) return price;
            return Math.Round(price, GetPairPricePrecision(pair));
        }

        /// <summary>
        /// Precision comes from the first positive source, checked in order: the pair's tick size,
        /// then its stored market price, then the chart's last price. Each result is clamped to
        /// 0..8, and 4 is used when none of the three is positive.
        /// </summary>
        private int GetPairPricePrecision(CurrencyPair pair)
        {
            if (pair.TickSize > 0)
                return Math.Clamp(TradeUtilities.GetPrecisionFraction(pair.TickSize), 0, 8);
            if (pair.MarketPrice > 0)
                return Math.Clamp(TradeUtilities.GetPrecisionFraction(pair.MarketPrice), 0, 8);
            var marketPrice = (decimal)GetMarketPrice();
            if (marketPrice > 0)
                return Math.Clamp(TradeUtilities.GetPrecisionFraction(marketPrice), 0, 8);
            return 4;
        }

        /// <summary>
        /// Starts one chart pick for Price. The flag is set before the adapter call, and both
        /// callbacks are wrapped in Executor.UseMainThread so the bound properties change on the
        /// main thread. Either callback clears the flag: by storing the picked price or on cancel.
        /// </summary>
        private void StartPickingPriceFromChart()
        {
            if (IsPickingPrice)
                return;
            IsPickingPrice = true;
            _chartViewModel.ChartAdapter.StartPickingPrice(
                onPicked: price => Executor.UseMainThread(() => OnPricePickedFromChart(price)),
                onCancel: () => Executor.UseMainThread(() => IsPickingPrice = false));
        }

        /// <summary>
        /// Same pattern as StartPickingPriceFromChart, but fills TriggerPrice and clears its own
        /// flag.
        /// </summary>
        private void StartPickingTriggerPriceFromChart()
        {
            if (IsPickingTriggerPrice)
                return;
            IsPickingTriggerPrice = true;
            _chartViewModel.ChartAdapter.StartPickingPrice(
                onPicked: price => Executor.UseMainThread(() => OnTriggerPricePickedFromChart(price)),
                onCancel: () => Executor.UseMainThread(() => IsPickingTriggerPrice = false));
        }

        /// <summary>
        /// Same pattern as StartPickingPriceFromChart, but fills TakeProfitPrice.
        /// </summary>
        private void StartPickingTakeProfitFromChart()
        {
            if (IsPickingTakeProfitPrice)
                return;
            IsPickingTakeProfitPrice = true;
            _chartViewModel.ChartAdapter.StartPickingPrice(
                onPicked: price => Executor.UseMainThread(() => OnTakeProfitPickedFromChart(price)),
                onCancel: () => Executor.UseMainThread(() => IsPickingTakeProfitPrice = false));
        }

        /// <summary>
        /// Same pattern as StartPickingPriceFromChart, but fills StopLossPrice.
        /// </summary>
        private void StartPickingStopLossFromChart()
        {
            if (IsPickingStopLossPrice)
                return;
            IsPickingStopLossPrice = true;
            _chartViewModel.ChartAdapter.StartPickingPrice(
                onPicked: price => Executor.UseMainThread(() => OnStopLossPickedFromChart(price)),
                onCancel: () => Executor.UseMainThread(() => IsPickingStopLossPrice = false));
        }

        /// <summary>
        /// Read only when an order is placed. TP/SL is then attached only if the pair had no open
        /// position at that moment.
        /// </summary>
        private bool _isTpSlEnabled;
        public bool IsTpSlEnabled
        {
            get => GetProperty(ref _isTpSlEnabled);
            set => SetProperty(ref _isTpSlEnabled, value);
        }

        /// <summary>
        /// Sent to the trade service as reduceOnly true when set, and as null (not false)
        /// otherwise.
        /// </summary>
        private bool _isReduceOnly;
        public bool IsReduceOnly
        {
            get => GetProperty(ref _isReduceOnly);
            set => SetProperty(ref _isReduceOnly, value);
        }

        /// <summary>
        /// Zero means no take-profit, because TryPlaceTpSl skips prices that are not positive.
        /// </summary>
        private decimal _takeProfitPrice;
        public decimal TakeProfitPrice
        {
            get => GetProperty(ref _takeProfitPrice);
            set
            {
                SetProperty(ref _takeProfitPrice, value,
                    () => OnPropertyChanged(nameof(TakeProfitPriceDisplay)));
            }
        }

        /// <summary>
        /// Text binding for the take-profit box. Blank or unparsable input becomes 0 rather than
        /// throwing, which clears the take-profit.
        /// </summary>
        public string TakeProfitPriceDisplay
        {
            get => FormatDecimalDisplay(TakeProfitPrice);
            set => TakeProfitPrice = ParseDecimalInput(value);
        }

        private decimal _stopLossPrice;
        public decimal StopLossPrice
        {
            get => GetProperty(ref _stopLossPrice);
            set
            {
                SetProperty(ref _stopLossPrice, value,
                    () => OnPropertyChanged(nameof(StopLossPriceDisplay)));
            }
        }

        /// <summary>
        /// Text binding for the stop-loss box, with the same parsing and zero-on-error rule as
        /// TakeProfitPriceDisplay.
        /// </summary>
        public string StopLossPriceDisplay
        {
            get => FormatDecimalDisplay(StopLossPrice);
            set => StopLossPrice = ParseDecimalInput(value);
        }

        /// <summary>
        /// Sets what Size means. In USDT, Size is a quote amount; in Lot, it is a base-asset
        /// quantity, as the conversions in SizeApproxDisplay and GetOrderValueUsdt show. The
        /// default is USDT.
        /// </summary>
        private TradingUnitType _unitType = TradingUnitType.Usdt;
        public TradingUnitType UnitType
        {
            get => GetProperty(ref _unitType);
            set
            {
                SetProperty(ref _unitType, value, () =>
                {
                    OnPropertyChanged(nameof(UnitTypeName));
                    OnPropertyChanged(nameof(Total));
                    OnPropertyChanged(nameof(SizeApproxDisplay));
                    OnPropertyChanged(nameof(MarginCostDisplay));
                    OnPropertyChanged(nameof(FeeDisplay));
                });
            }
        }

        /// <summary>
        /// Label for the unit: USDT, or the pair's base asset, falling back to "Lot" when no pair
        /// is selected.
        /// </summary>
        public string UnitTypeName
        {
            get
            {
                if (UnitType == TradingUnitType.Usdt)
                    return "USDT";

                return _chartViewModel.SelectedCurrencyPair != CurrencyPairDefaults.Instance
                    ? _chartViewModel.SelectedCurrencyPair.BaseAsset
                    : "Lot";
            }
        }

        /// <summary>
        /// Limit price, also used as the limit part of a conditional-limit order. Changing it
        /// refreshes every derived display and recomputes a percent-based Size, because in Lot
        /// units Size is the amount divided by Price.
        /// </summary>
        private decimal _price;
        public decimal Price
        {
            get => GetProperty(ref _price);
            set
            {
                SetProperty(ref _price, value, () =>
                {
                    OnPropertyChanged(nameof(Total));
                    OnPropertyChanged(nameof(PriceDisplay));
                    OnPropertyChanged(nameof(SizeApproxDisplay));
                    OnPropertyChanged(nameof(MarginCostDisplay));
                    OnPropertyChanged(nameof(LiquidationPriceDisplay));
                    OnPropertyChanged(nameof(FeeDisplay));
                    RecomputeSizeFromPercent();
                });
            }
        }

        /// <summary>
        /// Text binding for Price, parsed with ParseDecimalInput and shown with
        /// FormatDecimalDisplay.
        /// </summary>
        public string PriceDisplay
        {
            get => FormatDecimalDisplay(Price);
            set => Price = ParseDecimalInput(value);
        }

        /// <summary>
        /// Price at which a conditional order fires, and the reference price for a
        /// conditional-market order. Unlike Price, changing it does not recompute a percent-based
        /// Size.
        /// </summary>
        private decimal _triggerPrice;
        public decimal TriggerPrice
        {
            get => GetProperty(ref _triggerPrice);
            set
            {
                SetProperty(ref _triggerPrice, value, () =>
                {
                    OnPropertyChanged(nameof(Total));
                    OnPropertyChanged(nameof(TriggerPriceDisplay));
                    OnPropertyChanged(nameof(SizeApproxDisplay));
                    OnPropertyChanged(nameof(MarginCostDisplay));
                    OnPropertyChanged(nameof(LiquidationPriceDisplay));
                    OnPropertyChanged(nameof(FeeDisplay));
                });
            }
        }

        public string TriggerPriceDisplay
        {
            get => FormatDecimalDisplay(TriggerPrice);
            set => TriggerPrice = ParseDecimalInput(value);
        }

        /// <summary>
        /// Commas are turned into dots and the text is parsed with the invariant culture, so "1,5"
        /// and "1.5" both give 1.5. Text containing both, such as "1,234.5", becomes "1.234.5" and
        /// fails. Null, blank and unparsable input all yield 0.
        /// </summary>
        private static decimal ParseDecimalInput(string? value)
        {
            var text = (value?.Trim() ?? string.Empty).Replace(',', '.');
            if (text.Length == 0)
                return 0M;
            return decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsed)
                ? parsed
                : 0M;
        }

        /// <summary>
        /// Whole values are printed from the truncated value, which drops fractional zeros: 5.00m
        /// shows "5". A value with a fraction keeps its decimal scale, so 5.50m shows "5.50". The
        /// current culture's decimal separator is used.
        /// </summary>
        private static string FormatDecimalDisplay(decimal value)
        {
            var truncated = decimal.Truncate(value);
            return value == truncated
                ? truncated.ToString(CultureInfo.CurrentCulture)
                : value.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Order quantity in the current UnitType. It is set directly through SizeDisplay, or
        /// derived by RecomputeSizeFromPercent while percent mode is on.
        /// </summary>
        private decimal _size;
        public decimal Size
        {
            get => GetProperty(ref _size);
            set
            {
                SetProperty(ref _size, value, () =>
                {
                    OnPropertyChanged(nameof(Total));
                    OnPropertyChanged(nameof(SizeDisplay));
                    OnPropertyChanged(nameof(SizeApproxDisplay));
                    OnPropertyChanged(nameof(MarginCostDisplay));
                    OnPropertyChanged(nameof(LiquidationPriceDisplay));
                    OnPropertyChanged(nameof(FeeDisplay));
                });
            }
        }

        /// <summary>
        /// Percent of the leveraged available balance to use. A positive value turns on percent
        /// mode and derives Size; zero or less turns percent mode off and sets Size to 0.
        /// </summary>
        private double _sizePercent;
        public double SizePercent
        {
            get => GetProperty(ref _sizePercent);
            set
            {
                SetProperty(ref _sizePercent, value, () =>
                {
                    IsSizeAsPercent = value > 0;

                    if (value <= 0)
                        Size = 0M;
                    else
                        RecomputeSizeFromPercent();

                    OnPropertyChanged(nameof(SizeDisplay));
                });
            }
        }

        /// <summary>
        /// While true, SizeDisplay shows the percent, and Size follows balance, leverage, price and
        /// unit changes through RecomputeSizeFromPercent.
        /// </summary>
        private bool _isSizeAsPercent;
        public bool IsSizeAsPercent
        {
            get => GetProperty(ref _isSizeAsPercent);
            set
            {
                SetProperty(ref _isSizeAsPercent, value,
                    () => OnPropertyChanged(nameof(SizeDisplay)));
            }
        }

        /// <summary>
        /// One text box takes two kinds of input: text ending in % is a percentage, and anything
        /// else is an absolute size. An absolute Size of zero or less shows as empty text.
        /// </summary>
        public string SizeDisplay
        {
            get
            {
                if (IsSizeAsPercent)
                    return $"{Math.Round(SizePercent)}%";

                return Size <= 0 ? string.Empty : Size.ToString(CultureInfo.InvariantCulture);
            }
            // The setter writes the backing fields directly and raises the notifications itself,
            // so the SizePercent setter's side effects (zeroing or recomputing Size) do not run
            // partway through.
            set
            {
                var text = value?.Trim() ?? string.Empty;
                // Empty text turns percent mode off and sets both the percent and Size to 0.
                if (text.Length == 0)
                {
                    _isSizeAsPercent = false;
                    _sizePercent = 0;
                    Size = 0M;
                    OnPropertyChanged(nameof(SizePercent));
                    OnPropertyChanged(nameof(IsSizeAsPercent));
                    OnPropertyChanged(nameof(SizeDisplay));
                    return;
                }

                // For example, "25 %" gives 25, clamped to 0..100. "0%" leaves percent mode off,
                // and Size keeps its old value because RecomputeSizeFromPercent returns early.
                // Unparsable percent text changes nothing.
                if (text.EndsWith("%", StringComparison.Ordinal))
                {
                    if (decimal.TryParse(text.TrimEnd('%').Trim().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out var percent))
                    {
                        var clamped = (double)Math.Clamp(percent, 0, 100);
                        _isSizeAsPercent = clamped > 0;
                        _sizePercent = clamped;
                        OnPropertyChanged(nameof(SizePercent));
                        OnPropertyChanged(nameof(IsSizeAsPercent));
                        RecomputeSizeFromPercent();
                        OnPropertyChanged(nameof(SizeDisplay));
                    }
                    return;
                }

                // A plain number turns percent mode off and becomes Size as entered. Text that
                // does not parse leaves every value unchanged.
                if (decimal.TryParse(text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out var sized))
                {
                    _isSizeAsPercent = false;
                    _sizePercent = 0;
                    OnPropertyChanged(nameof(SizePercent));
                    OnPropertyChanged(nameof(IsSizeAsPercent));
                    Size = sized;
                    OnPropertyChanged(nameof(SizeDisplay));
                }
            }
        }

        /// <summary>
        /// Sum of the watched quote and BNFCR balances, set only by RecomputeAvailableBalance. A
        /// change refreshes the leveraged amount and the liquidation estimate, and re-derives Size
        /// in percent mode.
        /// </summary>
        private decimal _availableUsdtBalance;
        public decimal AvailableUsdtBalance
        {
            get => GetProperty(ref _availableUsdtBalance);
            private set
            {
                SetProperty(ref _availableUsdtBalance, value, () =>
                {
                    OnPropertyChanged(nameof(LeveragedAvailable));
                    OnPropertyChanged(nameof(LiquidationPriceDisplay));
                    RecomputeSizeFromPercent();
                });
            }
        }

        /// <summary>
        /// Assets whose PropertyChanged this instance currently handles. Both are replaced on each
        /// RefreshWatchedAssets and released by UnsubscribeWatchedAssets.
        /// </summary>
        private Asset? _watchedQuoteAsset;
        private Asset? _watchedBnfcrAsset;

        /// <summary>
        /// _leverage is the value shown and edited. _committedLeverage is the last value sent to
        /// the exchange or taken from the pair, so CommitLeverage calls the service only when the
        /// edited value has moved away from it.
        /// </summary>
        private int _leverage = 1;
        private int _committedLeverage = 1;
        /// <summary>
        /// Clamped to 1..LeverageMaximum; for example, 200 on a pair with MaxLeverage 125 becomes
        /// 125. On a futures pair, the new value is written to the pair's Leverage at once, and the
        /// pair-change handler ignores that echo because it equals _leverage. The exchange is told
        /// only in CommitLeverage.
        /// </summary>
        public int Leverage
        {
            get => GetProperty(ref _leverage);
            set
            {
                var clamped = Math.Clamp(value, 1, LeverageMaximum);
                if (_leverage == clamped)
                    return;

                _leverage = clamped;
                OnPropertyChanged(nameof(Leverage));
                OnPropertyChanged(nameof(LeverageDisplay));
                OnPropertyChanged(nameof(LeveragedAvailable));
                OnPropertyChanged(nameof(Total));
                OnPropertyChanged(nameof(MarginCostDisplay));
                OnPropertyChanged(nameof(LiquidationPriceDisplay));
                RecomputeSizeFromPercent();

                CurrencyPair pair = _chartViewModel.SelectedCurrencyPair;
                if (IsFuturesPair && pair.Leverage != clamped)
                    pair.Leverage = clamped;
            }
        }

        /// <summary>
        /// 125 when no pair is selected; otherwise the pair's MaxLeverage, but at least 1, so a
        /// pair reporting 0 still allows 1x.
        /// </summary>
        public int LeverageMaximum
        {
            get
            {
                var pair = _chartViewModel.SelectedCurrencyPair;
                return pair == CurrencyPairDefaults.Instance
                    ? 125
                    : Math.Max(1, pair.MaxLeverage);
            }
        }

        /// <summary>
        /// Sends the edited leverage to the exchange once it differs from the committed value.
        /// Repeated calls with an unchanged value do nothing.
        /// </summary>
        public void CommitLeverage()
        {
            if (_committedLeverage == _leverage)
                return;

            _committedLeverage = _leverage;
            ApplyLeverage(_leverage);
        }

        public string LeverageDisplay => $"{Leverage}x";

        /// <summary>
        /// Buying power used for sizing. For example, a balance of 200 at 5x gives 1000, so 50%
        /// yields a Size of 500 in USDT units.
        /// </summary>
        public decimal LeveragedAvailable => AvailableUsdtBalance * Leverage;

        /// <summary>
        /// False when no pair is selected. It is re-raised by SeedLeverageFromPair each time the
        /// pair changes.
        /// </summary>
        public bool IsFuturesPair
        {
            get
            {
                var pair = _chartViewModel.SelectedCurrencyPair;
                return pair != CurrencyPairDefaults.Instance && pair.MarketType == MarketType.Futures;
            }
        }

        private ToolsTheme ToolsTheme => _appConfiguration.ThemesConfiguration.ToolsTheme;

        /// <summary>
        /// Colour strings for the panel, read from the tools theme on each access and re-raised
        /// together by OnPanelThemeChanged.
        /// </summary>
        public string PanelBackgroundHex => GetThemeHex(ThemeColorType.ChartTradingPanelBackground);
        public string PanelBorderHex => GetThemeHex(ThemeColorType.ChartTradingPanelBorder);
        public string BuyButtonHex => GetThemeHex(ThemeColorType.ChartTradingPanelBuyButton);
        public string SellButtonHex => GetThemeHex(ThemeColorType.ChartTradingPanelSellButton);
        public string LeverageButtonHex => GetThemeHex(ThemeColorType.ChartTradingPanelLeverageBackground);
        public string InSpreadHex => GetThemeHex(ThemeColorType.ChartTradingPanelInSpreadBackground);
        public string SeparatorHex => GetThemeHex(ThemeColorType.ChartTradingPanelSeparator);
        public string TextHex => GetThemeHex(ThemeColorType.ChartTradingPanelText);
        public string HighlightedTextHex => GetThemeHex(ThemeColorType.ChartTradingPanelHighlightedText);
        public string CheckBoxBorderHex => GetThemeHex(ThemeColorType.ChartTradingPanelCheckBoxBorder);
        public string CheckBoxTickHex => GetThemeHex(ThemeColorType.ChartTradingPanelCheckBoxTick);
        public string ButtonAccentHex => GetThemeHex(ThemeColorType.ChartTradingPanelButtonAccent);
        public string ButtonSelectedBackgroundHex => GetThemeHex(ThemeColorType.ChartTradingPanelButtonSelectedBackground);

        /// <summary>
        /// True only when a pair is selected and the connections service reports its exchange as
        /// active. It is re-raised on pair change and on ActiveApiKeyChanged.
        /// </summary>
        public bool IsExchangeConnected
        {
            get
            {
                var pair = _chartViewModel.SelectedCurrencyPair;
                return pair != CurrencyPairDefaults.Instance
                    && _connectionsConfigurationService.IsActive(pair.ExchangeType);
            }
        }

        /// <summary>
        /// Reuses the buy-button colour for connected and the sell-button colour for disconnected.
        /// </summary>
        public string ConnectionIndicatorHex =>
            IsExchangeConnected ? BuyButtonHex : SellButtonHex;

        /// <summary>
        /// For example, a pair with interval "1h" shows its DisplaySymbol, then " · 1h". With no
        /// pair, only the interval is shown, which may be empty.
        /// </summary>
        public string PairAndTimeframeDisplay
        {
            get
            {
                var pair = _chartViewModel.SelectedCurrencyPair;
                var interval = _chartViewModel.SelectedInterval?.Value ?? string.Empty;
                if (pair == CurrencyPairDefaults.Instance)
                    return interval;
                if (!string.IsNullOrEmpty(interval))
                    return pair.DisplaySymbol + " · " + interval;
                return pair.DisplaySymbol;
            }
        }

        /// <summary>
        /// Shows the pair's market price, or the chart's last OHLC value when that is not positive.
        /// It is empty when neither is positive.
        /// </summary>
        public string MidPriceDisplay
        {
            get
            {
                var pair = _chartViewModel.SelectedCurrencyPair;
                var price = pair == CurrencyPairDefaults.Instance ? 0M : pair.MarketPrice;
                if (price <= 0)
                    price = (decimal)GetMarketPrice();
                return price <= 0 ? string.Empty : FormatDecimalDisplay(price);
            }
        }

        /// <summary>
        /// Converts Size into the other unit as a hint. The reference price depends on the order
        /// type. Market orders use the chart price. Conditional orders use Price for the limit
        /// variant with a positive Price, and TriggerPrice otherwise. Limit orders use Price, or
        /// the pair's market price. Any non-positive result then falls back to the pair's price,
        /// then the chart's price.
        /// </summary>
        public string SizeApproxDisplay
        {
            get
            {
                if (Size <= 0)
                    return string.Empty;

                var pair = _chartViewModel.SelectedCurrencyPair;
                if (pair == CurrencyPairDefaults.Instance)
                    return string.Empty;

                var referencePrice = OrderType switch
                {
                    ChartTradingOrderType.Market => (decimal)GetMarketPrice(),
                    ChartTradingOrderType.Conditional => IsConditionalLimit && Price > 0 ? Price : TriggerPrice,
                    _ => Price > 0 ? Price : pair.MarketPrice
                };

                if (referencePrice <= 0)
                    referencePrice = pair.MarketPrice;
                if (referencePrice <= 0)
                    referencePrice = (decimal)GetMarketPrice();
                if (referencePrice <= 0)
                    return string.Empty;

                // In USDT units, the hint is a base quantity: Size 100 at price 25000 gives "~
                // 0.004" followed by the upper-case base asset. In Lot units, it is Size × price
                // in USDT, rounded to 4 places.
                if (UnitType == TradingUnitType.Usdt)
                {
                    var usdtValue = Size / referencePrice;
                    return "~ " + FormatApproxNumber(Math.Round(usdtValue, 8)) + " " + pair.BaseAsset.ToUpperInvariant();
                }

                var baseValue = Math.Round(Size * referencePrice, 4);
                return "~ " + FormatApproxNumber(baseValue) + " USDT";
            }
        }

        /// <summary>
        /// Uses the same reference-price choice and fallbacks as SizeApproxDisplay, returned as a
        /// number. It returns 0 when no pair is selected or no price is known.
        /// </summary>
        private decimal GetEffectivePrice()
        {
            var pair = _chartViewModel.SelectedCurrencyPair;
            if (pair == CurrencyPairDefaults.Instance)
                return 0M;

            var referencePrice = OrderType switch
            {
                ChartTradingOrderType.Market => (decimal)GetMarketPrice(),
                ChartTradingOrderType.Conditional => IsConditionalLimit && Price > 0 ? Price : TriggerPrice,
                _ => Price > 0 ? Price : pair.MarketPrice
            };

            if (referencePrice <= 0)
                referencePrice = pair.MarketPrice;
            if (referencePrice <= 0)
                referencePrice = (decimal)GetMarketPrice();
            return referencePrice;
        }

        /// <summary>
        /// Order notional in USDT: Size itself in USDT units, otherwise Size × the effective price.
        /// It returns 0 when either value is not positive.
        /// </summary>
        private decimal GetOrderValueUsdt()
        {
            if (Size <= 0)
                return 0M;

            if (UnitType == TradingUnitType.Usdt)
                return Size;

            var referencePrice = GetEffectivePrice();
            return referencePrice <= 0 ? 0M : Size * referencePrice;
        }

        /// <summary>
        /// First open position with non-zero quantity on the selected futures pair. Returns null
        /// for spot pairs or when no pair is selected.
        /// </summary>
        private Position? GetOpenPositionForPair()
        {
            var pair = _chartViewModel.SelectedCurrencyPair;
            if (pair == CurrencyPairDefaults.Instance || pair.MarketType != MarketType.Futures)
                return null;

            return _tradeService.Positions
                .GetFirst(pair, p => !p.IsClosed && p.Quantity != 0M);
        }

        /// <summary>
        /// Initial margin for futures: notional divided by leverage, rounded to 4 places. For
        /// example, 1000 USDT at 10x shows 100.
        /// </summary>
        public string MarginCostDisplay
        {
            get
            {
                if (!IsFuturesPair)
                    return string.Empty;

                var orderValueUsdt = GetOrderValueUsdt();
                if (orderValueUsdt <= 0)
                    return string.Empty;

                var leverage = Math.Max(1, Leverage);
                return FormatApproxNumber(Math.Round(orderValueUsdt / leverage, 4));
            }
        }

        /// <summary>
        /// For example, "Isolated" becomes "(Isolated)" on a futures pair; on a spot pair the text
        /// is empty.
        /// </summary>
        public string MarginModeBracketed =>
            IsFuturesPair ? "(" + MarginModeDisplay + ")" : string.Empty;

        /// <summary>
        /// An open position's own liquidation price takes precedence. Otherwise the estimate takes
        /// the margin backing the order: the initial margin when the mode is "Isolated", else the
        /// larger of initial margin and available balance. The price drops by that margin per unit
        /// of quantity. Example: notional 1000 at entry 100 with 10x gives margin 100 and
        /// liquidation 90; in the other mode with a balance of 300, it gives 70.
        /// </summary>
        public string LiquidationPriceDisplay
        {
            get
            {
                if (!IsFuturesPair)
                    return string.Empty;

                var pair = _chartViewModel.SelectedCurrencyPair;
                var existing = GetOpenPositionForPair();
                if (existing != null && existing.LiquidationPrice > 0)
                    return FormatDecimalDisplay(Math.Round(existing.LiquidationPrice, GetPairPricePrecision(pair)));

                var entryPrice = GetEffectivePrice();
                if (entryPrice <= 0)
                    return string.Empty;

                var leverage = Math.Max(1, Leverage);
                // At 1x no estimate is shown, even though the division below would still work.
                if (leverage <= 1)
                    return string.Empty;

                var notional = GetOrderValueUsdt();
                if (notional <= 0)
                    return string.Empty;

                var initialMargin = notional / leverage;
                var availableForMargin = MarginModeDisplay == "Isolated" ? initialMargin : Math.Max(initialMargin, AvailableUsdtBalance);

                var tolerance = availableForMargin * entryPrice / notional;
                var liqPrice = entryPrice - tolerance;

                // A margin larger than the notional pushes the estimate to zero or below, and that
                // case shows as empty.
                return liqPrice <= 0
                    ? string.Empty
                    : FormatDecimalDisplay(Math.Round(liqPrice, GetPairPricePrecision(pair)));
            }
        }

        /// <summary>
        /// Estimated taker fee on the notional, using the pair's taker fee when positive and 0.0005
        /// otherwise. For example, 1000 USDT × 0.0005 = 0.5000, and the decimal keeps that scale,
        /// so it shows as "~ 0.5000".
        /// </summary>
        public string FeeDisplay
        {
            get
            {
                var pair = _chartViewModel.SelectedCurrencyPair;
                if (pair == CurrencyPairDefaults.Instance)
                    return string.Empty;

                var orderValueUsdt = GetOrderValueUsdt();
                if (orderValueUsdt <= 0)
                    return string.Empty;

                var feeRate = pair.Fee?.TakerFee is { } taker && taker > 0 ? taker : 0.0005M;

                var fee = Math.Round(orderValueUsdt * feeRate, 4);
                return fee <= 0 ? string.Empty : "~ " + FormatApproxNumber(fee);
            }
        }

        /// <summary>
        /// Precision shrinks as magnitude grows. Values of 10000 or more show only the whole part
        /// (12345.67 gives 12345). Values of 10 or more show up to 3 decimals without trailing
        /// zeros (12.34567 gives 12.346). Smaller values go through FormatDecimalDisplay.
        /// </summary>
        private static string FormatApproxNumber(decimal value)
        {
            var magnitude = decimal.Truncate(Math.Abs(value));
            if (magnitude >= 10000)
                return decimal.Truncate(value).ToString(CultureInfo.CurrentCulture);
            if (magnitude >= 10)
                return Math.Round(value, 3).ToString("0.###", CultureInfo.CurrentCulture);
            return FormatDecimalDisplay(value);
        }

        /// <summary>
        /// A missing theme entry falls back to opaque grey, #FF808080, instead of throwing.
        /// </summary>
        private string GetThemeHex(ThemeColorType key) =>
            ToolsTheme.HexDictionary.TryGetValue(key, out var hex) ? hex : "#FF808080";

        /// <summary>
        /// Order value for the form: Size itself in USDT units, otherwise Size × the order's price,
        /// rounded to 4 places. Unlike GetEffectivePrice there are no fallbacks here, so a zero
        /// Price gives 0.
        /// </summary>
        public decimal Total
        {
            get
            {
                if (UnitType == TradingUnitType.Usdt)
                    return Size;

                var orderPrice = OrderType switch
                {
                    ChartTradingOrderType.Market => (decimal)GetMarketPrice(),
                    ChartTradingOrderType.Conditional => IsConditionalLimit ? Price : TriggerPrice,
                    _ => Price
                };

                return Math.Round(Size * orderPrice, 4);
            }
        }

        /// <summary>
        /// Commands are created once in the constructor and bound by the view.
        /// </summary>
        public ICommand ToggleUnitTypeCommand { get; }
        public ICommand BuyCommand { get; }
        public ICommand SellCommand { get; }
        public ICommand PickPriceCommand { get; }
        public ICommand PickTriggerPriceCommand { get; }
        public ICommand PickTakeProfitCommand { get; }
        public ICommand PickStopLossCommand { get; }
        public ICommand SetSizePercentCommand { get; }

        /// <summary>
        /// The order of steps matters. Event handlers are attached first; then the watched assets,
        /// the pair subscription and the leverage are set from the current pair. Saved defaults are
        /// loaded after that, which relies on _leverage already holding the pair's value. The
        /// persistence handler is attached last, so loading cannot trigger a write.
        /// </summary>
        public ChartTradingPanelViewModel(
            ChartViewModel chartViewModel,
            TradeService tradeService,
            AppConfiguration appConfiguration,
            ConnectionsConfigurationService connectionsConfigurationService)
        {
            _chartViewModel = chartViewModel;
            _tradeService = tradeService;
            _appConfiguration = appConfiguration;
            _connectionsConfigurationService = connectionsConfigurationService;

            // Toggling the unit changes what Size means. In percent mode Size is re-derived for
            // the new unit, while an absolute Size keeps its number.
            ToggleUnitTypeCommand = new RelayCommand(_ =>
            {
                UnitType = UnitType == TradingUnitType.Lot ? TradingUnitType.Usdt : TradingUnitType.Lot;
                RecomputeSizeFromPercent();
            });

            // CanPlaceOrder serves as CanExecute for both the buy and sell commands.
            BuyCommand = new RelayCommand(_ => PlaceOrder(TradingOperationType.Buy), _ => CanPlaceOrder());
            SellCommand = new RelayCommand(_ => PlaceOrder(TradingOperationType.Sell), _ => CanPlaceOrder());
            PickPriceCommand = new RelayCommand(_ => StartPickingPriceFromChart());
            PickTriggerPriceCommand = new RelayCommand(_ => StartPickingTriggerPriceFromChart());
            PickTakeProfitCommand = new RelayCommand(_ => StartPickingTakeProfitFromChart());
            PickStopLossCommand = new RelayCommand(_ => StartPickingStopLossFromChart());
            // The parameter is read through ToString, accepting a comma as the decimal mark, and
            // is clamped to 0..100 before it goes through SizePercent. For example, "50" sets 50%.
            // Null, empty and unparsable parameters are ignored.
            SetSizePercentCommand = new RelayCommand(param =>
            {
                if (param is null)
                    return;

                var text = param.ToString();
                if (string.IsNullOrEmpty(text))
                    return;

                if (double.TryParse(text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out var percent))
                    SizePercent = Math.Clamp(percent, 0, 100);
            });

            _chartViewModel.PropertyChanged += OnChartViewModelPropertyChanged;
            ((INotifyCollectionChanged)_tradeService.Assets.ReadonlyMainObservableCollection).CollectionChanged += OnAssetsCollectionChanged;
            ToolsTheme.ChartThemeChanged += OnPanelThemeChanged;
            _connectionsConfigurationService.ActiveApiKeyChanged += OnActiveApiKeyChanged;

            // The asset refresh is deferred until the main thread is idle; the leverage steps run
            // immediately.
            ScheduleRefreshWatchedAssets();
            ResubscribeToPairLeverage();
            SeedLeverageFromPair();
            TryRefreshLeverageFromExchange();
            LoadDefaultsFromConfig();

            PropertyChanged += OnSelfPropertyChangedForPersist;
        }

        /// <summary>
        /// Names of properties whose change writes the panel defaults to the configuration. The
        /// derived radio-button names are included too, so any single notification triggers a save.
        /// </summary>
        private static readonly HashSet<string> _persistedPropertyNames = new()
        {
            nameof(OrderType),
            nameof(IsLimitOrder),
            nameof(IsMarketOrder),
            nameof(IsConditionalOrder),
            nameof(IsConditionalLimit),
            nameof(IsConditionalMarket),
            nameof(UnitType),
            nameof(IsTpSlEnabled),
            nameof(IsReduceOnly),
            nameof(IsInSpread),
            nameof(Leverage)
        };

        /// <summary>
        /// Notifications for derived displays such as Total are filtered out here, so only settings
        /// changes reach PersistDefaultsToConfig.
        /// </summary>
        private void OnSelfPropertyChangedForPersist(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName is null)
                return;
            if (!_persistedPropertyNames.Contains(e.PropertyName))
                return;
            PersistDefaultsToConfig();
        }

        /// <summary>
        /// True while LoadDefaultsFromConfig runs, which makes PersistDefaultsToConfig return
        /// without writing.
        /// </summary>
        private bool _isLoadingDefaults;

        /// <summary>
        /// Each setter below runs its normal side effects; for example, setting OrderType may seed
        /// Price and TriggerPrice from the market.
        /// </summary>
        private void LoadDefaultsFromConfig()
        {
            var cfg = _appConfiguration.ChartTradingPanelGenericConfiguration;
            _isLoadingDefaults = true;
            try
            {
                // The stored int is cast directly to the enum.
                OrderType = (ChartTradingOrderType)cfg.DefaultOrderType;
                IsConditionalLimit = cfg.DefaultConditionalIsLimit;
                UnitType = cfg.DefaultUnitType;
                IsTpSlEnabled = cfg.DefaultTpSlEnabled;
                IsReduceOnly = cfg.DefaultReduceOnly;
                IsInSpread = cfg.DefaultInSpread;
                // The saved leverage is applied only to a futures pair that did not already supply
                // one. It goes straight into the fields to avoid a clamp against a maximum that may
                // not be known yet, and to avoid writing back to the pair.
                if (_leverage == 1 && IsFuturesPair && cfg.DefaultLeverage > 1)
                {
                    _leverage = cfg.DefaultLeverage;
                    _committedLeverage = cfg.DefaultLeverage;
                    OnPropertyChanged(nameof(Leverage));
                    OnPropertyChanged(nameof(LeverageDisplay));
                    OnPropertyChanged(nameof(LeveragedAvailable));
                }
            }
            finally
            {
                _isLoadingDefaults = false;
            }
        }

        /// <summary>
        /// Writes every persisted field whichever one changed. Leverage is saved from _leverage, so
        /// the saved value is the edited one, not the committed one.
        /// </summary>
        private void PersistDefaultsToConfig()
        {
            if (_isLoadingDefaults)
                return;

            var cfg = _appConfiguration.ChartTradingPanelGenericConfiguration;
            cfg.DefaultOrderType = (int)OrderType;
            cfg.DefaultConditionalIsLimit = IsConditionalLimit;
            cfg.DefaultUnitType = UnitType;
            cfg.DefaultTpSlEnabled = IsTpSlEnabled;
            cfg.DefaultReduceOnly = IsReduceOnly;
            cfg.DefaultInSpread = IsInSpread;
            cfg.DefaultLeverage = _leverage;
        }

        /// <summary>
        /// A new pair requires rewatching its assets, moving the pair subscription, adopting the
        /// pair's leverage, asking the exchange for a fresh value, and refreshing every
        /// pair-dependent display. An interval change only affects the title.
        /// </summary>
        private void OnChartViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ChartViewModel.SelectedCurrencyPair))
            {
                ScheduleRefreshWatchedAssets();
                ResubscribeToPairLeverage();
                SeedLeverageFromPair();
                TryRefreshLeverageFromExchange();
                OnPropertyChanged(nameof(PairAndTimeframeDisplay));
                OnPropertyChanged(nameof(IsExchangeConnected));
                OnPropertyChanged(nameof(ConnectionIndicatorHex));
                OnPropertyChanged(nameof(MidPriceDisplay));
                OnPropertyChanged(nameof(SizeApproxDisplay));
                OnPropertyChanged(nameof(MarginCostDisplay));
                OnPropertyChanged(nameof(MarginModeDisplay));
                OnPropertyChanged(nameof(MarginModeBracketed));
                OnPropertyChanged(nameof(LiquidationPriceDisplay));
                OnPropertyChanged(nameof(FeeDisplay));
            }
            else if (e.PropertyName == nameof(ChartViewModel.SelectedInterval))
                OnPropertyChanged(nameof(PairAndTimeframeDisplay));
        }

        /// <summary>
        /// Posts the connection notifications to the main thread and returns a task that has
        /// already completed.
        /// </summary>
        private Task OnActiveApiKeyChanged(ActiveApiKeyChangedParams args)
        {
            Executor.UseMainThread(() =>
            {
                OnPropertyChanged(nameof(IsExchangeConnected));
                OnPropertyChanged(nameof(ConnectionIndicatorHex));
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Applies only to futures pairs. The returned task is discarded, so its outcome is not
        /// observed here.
        /// </summary>
        private void TryRefreshLeverageFromExchange()
        {
            CurrencyPair pair = _chartViewModel.SelectedCurrencyPair;
            if (pair == CurrencyPairDefaults.Instance || pair.MarketType != MarketType.Futures)
                return;

            _ = _tradeService.RefreshLeverageAsync(pair);
        }

        /// <summary>
        /// The pair whose PropertyChanged this instance handles; null while no pair is selected.
        /// </summary>
        private CurrencyPair? _subscribedPair;

        /// <summary>
        /// Detaches from the old pair before attaching to the new one, so at most one pair is
        /// watched at a time.
        /// </summary>
        private void ResubscribeToPairLeverage()
        {
            if (_subscribedPair is not null)
                _subscribedPair.PropertyChanged -= OnSubscribedPairPropertyChanged;

            CurrencyPair currentPair = _chartViewModel.SelectedCurrencyPair;
            _subscribedPair = currentPair == CurrencyPairDefaults.Instance ? null : currentPair;

            if (_subscribedPair is not null)
                _subscribedPair.PropertyChanged += OnSubscribedPairPropertyChanged;
        }

        /// <summary>
        /// A Leverage change equal to _leverage is the echo of this panel's own write in the
        /// Leverage setter, so it is ignored; any other value re-seeds from the pair. MaxLeverage
        /// changes refresh only the maximum, and MarketPrice changes refresh the price-based
        /// displays.
        /// </summary>
        private void OnSubscribedPairPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, nameof(CurrencyPair.Leverage), StringComparison.Ordinal))
            {
                var pair = sender as CurrencyPair;
                if (pair is not null && pair.Leverage == _leverage)
                    return;
                SeedLeverageFromPair();
                return;
            }

            if (string.Equals(e.PropertyName, nameof(CurrencyPair.MaxLeverage), StringComparison.Ordinal))
            {
                OnPropertyChanged(nameof(LeverageMaximum));
                return;
            }

            if (string.Equals(e.PropertyName, nameof(CurrencyPair.MarketPrice), StringComparison.Ordinal))
            {
                OnPropertyChanged(nameof(MidPriceDisplay));
                OnPropertyChanged(nameof(SizeApproxDisplay));
                OnPropertyChanged(nameof(MarginCostDisplay));
                OnPropertyChanged(nameof(LiquidationPriceDisplay));
                OnPropertyChanged(nameof(FeeDisplay));
            }
        }

        /// <summary>
        /// Any change to the asset collection may add or remove the assets being watched, so the
        /// whole match is redone.
        /// </summary>
        private void OnAssetsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            ScheduleRefreshWatchedAssets();
        }

        /// <summary>
        /// Runs RefreshWatchedAssets later on the main thread when idle, instead of scanning assets
        /// inside the triggering handler.
        /// </summary>
        private void ScheduleRefreshWatchedAssets()
        {
            Executor.DeferToMainThreadWhenIdle(RefreshWatchedAssets);
        }

        /// <summary>
        /// Only AvailableBalance affects this panel; other asset property changes are ignored.
        /// </summary>
        private void OnAssetPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Asset.AvailableBalance))
                RecomputeAvailableBalance();
        }

        /// <summary>
        /// Scans assets on the pair's exchange whose account type fits the market. It takes the
        /// first asset named like the quote asset and, on Binance, the first asset named BNFCR.
        /// Both are then watched and their balances summed. With no pair selected, the balance is
        /// set to 0 and nothing is watched.
        /// </summary>
        private void RefreshWatchedAssets()
        {
            UnsubscribeWatchedAssets();

            var pair = _chartViewModel.SelectedCurrencyPair;
            if (pair == CurrencyPairDefaults.Instance)
            {
                AvailableUsdtBalance = 0;
                return;
            }

            var quote = pair.QuoteAsset?.ToUpperInvariant();
            Asset? quoteMatch = null;
            Asset? bnfcrMatch = null;

            foreach (var asset in _tradeService.Assets.ReadonlyMainObservableCollection)
            {
                if (asset.ExchangeType != pair.ExchangeType)
                    continue;
                if (!IsAccountTypeForMarket(asset.AccountType, pair.MarketType))
                    continue;

                // Because of the else-if, an asset matched as the quote asset is never also taken
                // as BNFCR. Once a quote match exists, later assets with the quote name fall
                // through to the BNFCR check.
                if (quoteMatch is null
                    && !string.IsNullOrEmpty(quote)
                    && string.Equals(asset.AssetName, quote, StringComparison.OrdinalIgnoreCase))
                {
                    quoteMatch = asset;
                }
                else if (bnfcrMatch is null
                    && pair.ExchangeType == CommonExchangeType.Binance
                    && string.Equals(asset.AssetName, "BNFCR", StringComparison.OrdinalIgnoreCase))
                {
                    bnfcrMatch = asset;
                }

                // Outside Binance, the first quote match ends the scan. On Binance both matches
                // are needed, otherwise the whole collection is read.
                if (quoteMatch is not null && (pair.ExchangeType != CommonExchangeType.Binance || bnfcrMatch is not null))
                    break;
            }

            _watchedQuoteAsset = quoteMatch;
            if (_watchedQuoteAsset is not null) _watchedQuoteAsset.PropertyChanged += OnAssetPropertyChanged;

            _watchedBnfcrAsset = bnfcrMatch;
            if (_watchedBnfcrAsset is not null) _watchedBnfcrAsset.PropertyChanged += OnAssetPropertyChanged;

            RecomputeAvailableBalance();
        }

        private static bool IsAccountTypeForMarket(CommonAccountType accountType, MarketType marketType)
        {
            // A unified account covers both markets. Otherwise futures use futures, contract or
            // margin accounts, and spot uses spot or fund accounts.
            if (accountType == CommonAccountType.Unified)
                return true;

            return marketType == MarketType.Futures
                ? accountType is CommonAccountType.Futures or CommonAccountType.Contract or CommonAccountType.Margin
                : accountType == CommonAccountType.Spot || accountType == CommonAccountType.Fund;
        }

        /// <summary>
        /// Removes both asset handlers and clears the fields, so a later RefreshWatchedAssets or
        /// Dispose never detaches twice.
        /// </summary>
        private void UnsubscribeWatchedAssets()
        {
            if (_watchedQuoteAsset is not null)
            {
                _watchedQuoteAsset.PropertyChanged -= OnAssetPropertyChanged;
                _watchedQuoteAsset = null;
            }
            if (_watchedBnfcrAsset is not null)
            {
                _watchedBnfcrAsset.PropertyChanged -= OnAssetPropertyChanged;
                _watchedBnfcrAsset = null;
            }
        }

        /// <summary>
        /// For example, 150 in the quote asset plus 50 in BNFCR gives 200; an asset that is not
        /// watched counts as 0.
        /// </summary>
        private void RecomputeAvailableBalance()
        {
            var quoteBalance = _watchedQuoteAsset?.AvailableBalance ?? 0M;
            var bnfcrBalance = _watchedBnfcrAsset?.AvailableBalance ?? 0M;
            AvailableUsdtBalance = quoteBalance + bnfcrBalance;
        }

        /// <summary>
        /// Runs the exchange call off the main thread and discards the task. It does nothing for
        /// spot pairs or when no pair is selected.
        /// </summary>
        private void ApplyLeverage(int leverage)
        {
            var pair = _chartViewModel.SelectedCurrencyPair;
            if (pair == CurrencyPairDefaults.Instance || pair.MarketType != MarketType.Futures)
                return;

            _ = Executor.AvoidMainThread(async () =>
            {
                await _tradeService.ChangeLeverage(pair, leverage);
            });
        }

        /// <summary>
        /// Copies the pair's leverage (at least 1, or 1 with no pair) into both _leverage and
        /// _committedLeverage. It bypasses the clamp and write-back in the Leverage setter, so
        /// adopting the pair's value never triggers ChangeLeverage.
        /// </summary>
        private void SeedLeverageFromPair()
        {
            var currentPair = _chartViewModel.SelectedCurrencyPair;
            var pairLeverage = currentPair == CurrencyPairDefaults.Instance ? 1 : Math.Max(currentPair.Leverage, 1);

            if (_leverage != pairLeverage)
            {
                _leverage = pairLeverage;
                OnPropertyChanged(nameof(Leverage));
                OnPropertyChanged(nameof(LeverageDisplay));
                OnPropertyChanged(nameof(LeveragedAvailable));
            }

            _committedLeverage = pairLeverage;

            // Raised every time, because the pair may have changed even when its leverage did not.
            OnPropertyChanged(nameof(IsFuturesPair));
            OnPropertyChanged(nameof(LeverageMaximum));
        }

        /// <summary>
        /// Runs only in percent mode. Example: a balance of 200 at 5x with 25% gives 250, which is
        /// Size 250 in USDT, or 250 / 50 = 5 base units at price 50. A zero balance sets Size to 0;
        /// a missing price in Lot units leaves Size unchanged.
        /// </summary>
        private void RecomputeSizeFromPercent()
        {
            if (!_isSizeAsPercent || _sizePercent <= 0)
                return;

            var balance = LeveragedAvailable;
            if (balance <= 0)
            {
                Size = 0M;
                return;
            }

            var percentAmount = balance * (decimal)_sizePercent / 100M;

            if (UnitType == TradingUnitType.Usdt)
            {
                Size = Math.Round(percentAmount, 4);
                return;
            }

            // Market orders use the chart price; other order types use Price, falling back to the
            // chart price.
            var price = OrderType == ChartTradingOrderType.Market
                ? (decimal)GetMarketPrice()
                : Price > 0 ? Price : (decimal)GetMarketPrice();
            if (price <= 0)
                return;

            Size = Math.Round(percentAmount / price, 8);
        }

        /// <summary>
        /// Detaches every handler attached by the constructor, the asset watch and the pair
        /// subscription before the base class is disposed.
        /// </summary>
        public override void Dispose()
        {
            PropertyChanged -= OnSelfPropertyChangedForPersist;
            _chartViewModel.PropertyChanged -= OnChartViewModelPropertyChanged;
            ((INotifyCollectionChanged)_tradeService.Assets.ReadonlyMainObservableCollection).CollectionChanged -= OnAssetsCollectionChanged;
            ToolsTheme.ChartThemeChanged -= OnPanelThemeChanged;
            _connectionsConfigurationService.ActiveApiKeyChanged -= OnActiveApiKeyChanged;
            UnsubscribeWatchedAssets();
            if (_subscribedPair is not null)
            {
                _subscribedPair.PropertyChanged -= OnSubscribedPairPropertyChanged;
                _subscribedPair = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Re-raises every theme colour, plus the connection indicator, which is built from two of
        /// them.
        /// </summary>
        private void OnPanelThemeChanged()
        {
            OnPropertyChanged(nameof(PanelBackgroundHex));
            OnPropertyChanged(nameof(PanelBorderHex));
            OnPropertyChanged(nameof(BuyButtonHex));
            OnPropertyChanged(nameof(SellButtonHex));
            OnPropertyChanged(nameof(LeverageButtonHex));
            OnPropertyChanged(nameof(InSpreadHex));
            OnPropertyChanged(nameof(SeparatorHex));
            OnPropertyChanged(nameof(TextHex));
            OnPropertyChanged(nameof(HighlightedTextHex));
            OnPropertyChanged(nameof(CheckBoxBorderHex));
            OnPropertyChanged(nameof(CheckBoxTickHex));
            OnPropertyChanged(nameof(ButtonAccentHex));
            OnPropertyChanged(nameof(ButtonSelectedBackgroundHex));
            OnPropertyChanged(nameof(ConnectionIndicatorHex));
        }

        /// <summary>
        /// Fills only empty prices, so a Price or TriggerPrice the user entered is kept. Nothing
        /// happens while the chart has no price.
        /// </summary>
        public void RefreshPriceFromMarket()
        {
            var marketPrice = (decimal)GetMarketPrice();
            if (marketPrice <= 0)
                return;

            if (Price <= 0)
                Price = marketPrice;
            if (TriggerPrice <= 0)
                TriggerPrice = marketPrice;

            OnPropertyChanged(nameof(Total));
        }

        /// <summary>
        /// Returns the chart's last OHLC value, or 0 when no plot is available; callers treat 0 as
        /// an unknown price.
        /// </summary>
        private double GetMarketPrice()
        {
            if (!_chartViewModel.TryGetPlot(out ChartWpfPlot? plot) || plot is null)
                return 0;

            return plot.LastOhlcValue;
        }

        /// <summary>
        /// Requires a pair and a positive Size. Limit orders need a Price unless in-spread pricing
        /// is on. Conditional orders need a trigger price and, for the limit variant, a Price.
        /// Market orders need nothing more here, though PlaceOrder also returns early without a
        /// chart price.
        /// </summary>
        private bool CanPlaceOrder()
        {
            if (_chartViewModel.SelectedCurrencyPair == CurrencyPairDefaults.Instance)
                return false;
            if (Size <= 0)
                return false;
            if (OrderType == ChartTradingOrderType.Limit && !IsInSpread && Price <= 0)
                return false;
            if (OrderType == ChartTradingOrderType.Conditional)
            {
                if (TriggerPrice <= 0)
                    return false;
                if (IsConditionalLimit && Price <= 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// All form values are copied on the main thread before the background task starts, so
        /// edits made while the order is in flight do not affect it.
        /// </summary>
        private void PlaceOrder(TradingOperationType operationType)
        {
            var pair = _chartViewModel.SelectedCurrencyPair;
            if (pair == CurrencyPairDefaults.Instance)
                return;

            var marketPrice = (decimal)GetMarketPrice();
            if (marketPrice <= 0)
                return;

            var unit = UnitType;
            var qty = Size;
            var reduceOnly = IsReduceOnly ? (bool?)true : null;
            var tpSlEnabled = IsTpSlEnabled;
            var tpPrice = TakeProfitPrice;
            var slPrice = StopLossPrice;
            // TP/SL is attached only when the pair had no open position before this order.
            var hasOpenPosition = _tradeService.Positions
                .GetFirst(pair, p => !p.IsClosed && p.Quantity != 0M) is not null;
            var shouldPlaceTpSl = tpSlEnabled && !hasOpenPosition;

            // The conditional path hands the trigger price, the limit flag and the configured stop
            // range to the trade service, then attaches TP/SL the same way as the normal path.
            if (OrderType == ChartTradingOrderType.Conditional)
            {
                var isLimit = IsConditionalLimit;
                var stopPrice = TriggerPrice;
                var stopRangePercent = _appConfiguration.OrderBookGenericConfiguration.StopOrderRangePercent;
                _ = Executor.AvoidMainThread(async () =>
                {
                    await _tradeService.PlaceStopOrder(pair, unit, operationType, qty, marketPrice,
                        stopPrice, isLimit, stopRangePercent);
                    if (shouldPlaceTpSl)
                        await TryPlaceTpSl(pair, marketPrice, tpPrice, slPrice);
                });
                return;
            }

            // Market orders use the chart price, in-spread orders use an offset computed from it,
            // and other orders use the entered Price.
            bool forceMarket = OrderType == ChartTradingOrderType.Market;
            decimal orderPrice;

            if (forceMarket)
                orderPrice = marketPrice;
            else if (IsInSpread)
                orderPrice = ComputeInSpreadPrice(operationType, marketPrice);
            else
                orderPrice = Price;

            _ = Executor.AvoidMainThread(async () =>
            {
                await _tradeService.PlaceOrder(pair, unit, operationType, qty, orderPrice, marketPrice,
                    reduceOnly: reduceOnly, forceMarketOrder: forceMarket);
                if (shouldPlaceTpSl)
                    await TryPlaceTpSl(pair, marketPrice, tpPrice, slPrice);
            });
        }

        /// <summary>
        /// Polls up to 25 times, 200 ms apart (about 5 s), for an open position with non-zero
        /// quantity on the pair. If none appears, it returns without placing anything; with neither
        /// price positive, it returns at once.
        /// </summary>
        private async Task TryPlaceTpSl(CurrencyPair pair, decimal marketPrice, decimal tpPrice, decimal slPrice)
        {
            if (tpPrice <= 0 && slPrice <= 0)
                return;

            for (var i = 0; i < 25; i++)
            {
                var position = _tradeService.Positions.GetFirst(pair, p => !p.IsClosed && p.Quantity != 0M);
                if (position is not null)
                    break;
                await Task.Delay(200);
            }

            var finalPosition = _tradeService.Positions.GetFirst(pair, p => !p.IsClosed && p.Quantity != 0M);
            if (finalPosition is null)
                return;

            // Take-profit and stop-loss are separate awaited calls with the same arguments apart
            // from the price, so an exception from the first skips the second.
            if (tpPrice > 0)
                await _tradeService.PlaceStopLossTakeProfit(pair, tpPrice, marketPrice, marketPrice, true);
            if (slPrice > 0)
                await _tradeService.PlaceStopLossTakeProfit(pair, slPrice, marketPrice, marketPrice, true);
        }

        /// <summary>
        /// Offsets the market price by LimitOrderRangePercent. A positive range moves buys up and
        /// sells down; a negative range does the reverse. For example, 0.1 at 50000 gives an offset
        /// of 50, so buy 50050 and sell 49950. A range of zero returns the market price unchanged.
        /// </summary>
        private decimal ComputeInSpreadPrice(TradingOperationType operationType, decimal marketPrice)
        {
            decimal rangePercent = _appConfiguration.OrderBookGenericConfiguration.LimitOrderRangePercent;

            if (rangePercent == 0m)
                return marketPrice;

            decimal offset = marketPrice * Math.Abs(rangePercent) / 100m;

            if (rangePercent > 0)
            {
                return operationType == TradingOperationType.Buy
                    ? marketPrice + offset
                    : marketPrice - offset;
            }

            return operationType == TradingOperationType.Buy
                ? marketPrice - offset
                : marketPrice + offset;
        }
    }
}
