/*
 * Backs a configuration view for generic order book options. Each display option is an enum whose
 * defined values are wrapped in selectable models, and setting a selection property writes that
 * model's Type into the shared OrderBookGenericConfiguration. A scope selector, whose property
 * changes are re-raised here, switches the volume threshold rows between the global volume
 * settings and the defaults for one exchange and market, and the rows are rebuilt whenever the
 * selector asks. The view model listens to the configuration for fill-flag, volume and reload
 * events and keeps at most one extra subscription, on the active market's settings. Dispose
 * detaches all of these subscriptions.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Font;
using JalbeDex.ApplicationCore.Configurations.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Generic;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Volume;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.Presentation.Commands;
using JalbeDex.Presentation.ViewModels.Configuration.OrderBook;
using JalbeDex.Presentation.ViewModels.Configuration.Base;

namespace JalbeDex.Presentation.ViewModels.Configuration.Application
{
    /// <summary>
    /// Selections flow both ways. The setters push the chosen Type into GenericConfiguration. The
    /// constructor and OnOpened read from the configuration by writing the backing fields directly,
    /// so reading never writes a value back.
    /// </summary>
    public class OrderBookGenericConfigurationViewModel : BaseConfigurationAreaViewModel
    {
        /// <summary>
        /// Both configuration accessors read through AppConfiguration on every access. The event
        /// subscriptions added in the constructor and removed in Dispose both go through this
        /// accessor, so they pair up only while it keeps returning the same object.
        /// </summary>
        public OrderBookGenericConfiguration GenericConfiguration =>
            AppConfiguration.OrderBookGenericConfiguration;

        public FontFamilyConfiguration FontFamilyConfiguration =>
            AppConfiguration.FontFamilyConfiguration;
        /// <summary>
        /// The field initializer creates the selector before the constructor body runs, so the
        /// handlers attached there exist before the first row rebuild. Scope, market and
        /// spot/futures state all live in the selector, and the properties below only forward to
        /// it.
        /// </summary>
        private readonly DefaultsScopeSelectorViewModel _defaultsScopeSelector = new();
        public ObservableCollection<OrderBookDefaultsScopeSelectionItem> DefaultsScopeOptions =>
            _defaultsScopeSelector.DefaultsScopeOptions;

        public OrderBookDefaultsScopeSelectionItem? SelectedDefaultsScope
        {
            get => _defaultsScopeSelector.SelectedDefaultsScope;
            set => _defaultsScopeSelector.SelectedDefaultsScope = value;
        }

        /// <summary>
        /// These read-only mirrors raise no notifications of their own. Their changes reach
        /// bindings through the selector events that the constructor re-raises.
        /// </summary>
        public bool IsGlobalScope => _defaultsScopeSelector.IsGlobalScope;

        public bool IsExchangeScope => _defaultsScopeSelector.IsExchangeScope;

        public MarketType SelectedMarket
        {
            get => _defaultsScopeSelector.SelectedMarket;
            set => _defaultsScopeSelector.SelectedMarket = value;
        }

        public bool IsSpotSelected
        {
            get => _defaultsScopeSelector.IsSpotSelected;
            set => _defaultsScopeSelector.IsSpotSelected = value;
        }

        public bool IsFuturesSelected
        {
            get => _defaultsScopeSelector.IsFuturesSelected;
            set => _defaultsScopeSelector.IsFuturesSelected = value;
        }

        /// <summary>
        /// This view model owns the rows. Each rebuild disposes and clears the old rows, then adds
        /// one row per field in OrderBookDefaultsFields.VolumeThresholds.
        /// </summary>
        public ObservableCollection<OrderBookVolumeThresholdRowViewModel> ActiveVolumeThresholdRows { get; } = [];
        private readonly ICommand _resetCurrentMarketVolumeDefaultsCommand;
        /// <summary>
        /// Holds the market settings currently observed, paired with the handler below so that
        /// exact delegate can be detached later. Both fields are null in global scope and after any
        /// unsubscribe.
        /// </summary>
        private OrderBookVolumeSettings? _activeMarketVolumeSettings;
        private PropertyChangedEventHandler? _activeMarketVolumeSettingsChangedHandler;

        /// <summary>
        /// The constructor initializes these fields and OnOpened realigns them. OnOpened assigns
        /// them directly and bypasses the setters, so the configuration is not written back.
        /// </summary>
        private TradeTickRenderConfigurationModel _tradeTickRenderConfigurationModel;
        private TickClusterRenderConfigurationModel _tickClusterRenderConfigurationModel;
        private OrderBookRulerStyleConfigurationModel _rulerStyleConfigurationModel;
        private OrderBookLevelThicknessConfigurationModel _levelThicknessConfigurationModel;
        private OrderBookPnlBarStyleConfigurationModel _pnlBarStyleConfigurationModel;
        private OrderBookPnlStyleConfigurationModel _orderBookPnlStyleConfigurationModel;
        private OrderBookTradePanelPositionConfigurationModel _orderBookTradeQuantitiesPositionConfigurationModel;
        private OrderBookTradePanelPositionConfigurationModel _orderBookPnlPositionConfigurationModel;
        private SlTpPnlBadgeDisplayModeConfigurationModel _slTpPnlBadgeDisplayModeConfigurationModel;
        private BreakEvenStopStyleConfigurationModel _breakEvenStopStyleConfigurationModel;
        private ClusterHighlightBorderStyleConfigurationModel _сlusterHighlightBorderStyleConfigurationModel;
        private GeneratedPresetMathConfigurationModel _generatedPresetMathConfigurationModel;

        /// <summary>
        /// Reads through TryGetCurrentMarketDefaults, so evaluating visibility never creates a
        /// market entry. A missing entry and an empty one both hide the reset. With no entry, null
        /// == false is false. With an entry whose VolumeSettings.IsEmpty is true, true == false is
        /// false. Only a non-empty entry in exchange scope shows it.
        /// </summary>
        public bool IsCurrentMarketVolumeDefaultsResetVisible =>
            IsExchangeScope && TryGetCurrentMarketDefaults()?.VolumeSettings.IsEmpty == false;

        public ICommand ResetCurrentMarketVolumeDefaultsCommand => _resetCurrentMarketVolumeDefaultsCommand;

        /// <summary>
        /// The initializer reads this array once, when the instance is created.
        /// </summary>
        public int[] FontSizes { get; } = FontFamilyConfigurationModelDefaults.FontSizes;

        /// <summary>
        /// Every selection property below has the same shape. The callback given to SetProperty
        /// copies the chosen model's Type into the matching GenericConfiguration property, which is
        /// how a pick in the view reaches the stored configuration.
        /// </summary>
        public TradeTickRenderConfigurationModel TickRenderConfigurationModel
        {
            get => _tradeTickRenderConfigurationModel;
            set
            {
                SetProperty(ref _tradeTickRenderConfigurationModel, value, () =>
                {
                    GenericConfiguration.TradeTickRenderType = value.Type;
                });
            }
        }

        public TickClusterRenderConfigurationModel TickClusterRenderConfigurationModel
        {
            get => _tickClusterRenderConfigurationModel;
            set
            {
                SetProperty(ref _tickClusterRenderConfigurationModel, value, () =>
                {
                    GenericConfiguration.TickClusterRenderType = value.Type;
                });
            }
        }

        public OrderBookRulerStyleConfigurationModel RulerStyleConfigurationModel
        {
            get => _rulerStyleConfigurationModel;
            set
            {
                SetProperty(ref _rulerStyleConfigurationModel, value, () =>
                {
                    GenericConfiguration.RulerStyle = value.Type;
                });
            }
        }

        public OrderBookLevelThicknessConfigurationModel LevelThicknessConfigurationModel
        {
            get => _levelThicknessConfigurationModel;
            set
            {
                SetProperty(ref _levelThicknessConfigurationModel, value, () =>
                {
                    GenericConfiguration.LevelThickness = value.Type;
                });
            }
        }

        public OrderBookPnlBarStyleConfigurationModel PnlBarStyleConfigurationModel
        {
            get => _pnlBarStyleConfigurationModel;
            set
            {
                SetProperty(ref _pnlBarStyleConfigurationModel, value, () =>
                {
                    GenericConfiguration.PnlBarStyle = value.Type;
                });
            }
        }

        public OrderBookPnlStyleConfigurationModel OrderBookPnlStyleConfigurationModel
        {
            get => _orderBookPnlStyleConfigurationModel;
            set
            {
                SetProperty(ref _orderBookPnlStyleConfigurationModel, value, () =>
                {
                    GenericConfiguration.OrderBookPnlStyle = value.Type;
                });
            }
        }

        /// <summary>
        /// This property and OrderBookPnlPositionConfigurationModel pick from the same
        /// OrderBookTradePanelPositionConfigurationModels collection. Both can therefore hold the
        /// same model instance while writing to different configuration properties.
        /// </summary>
        public OrderBookTradePanelPositionConfigurationModel OrderBookTradeQuantitiesPositionConfigurationModel
        {
            get => _orderBookTradeQuantitiesPositionConfigurationModel;
            set
            {
                SetProperty(ref _orderBookTradeQuantitiesPositionConfigurationModel, value, () =>
                {
                    GenericConfiguration.OrderBookTradeQuantitiesPosition = value.Type;
                });
            }
        }

        public OrderBookTradePanelPositionConfigurationModel OrderBookPnlPositionConfigurationModel
        {
            get => _orderBookPnlPositionConfigurationModel;
            set
            {
                SetProperty(ref _orderBookPnlPositionConfigurationModel, value, () =>
                {
                    GenericConfiguration.OrderBookPnlPosition = value.Type;
                });
            }
        }

        public SlTpPnlBadgeDisplayModeConfigurationModel SlTpPnlBadgeDisplayModeConfigurationModel
        {
            get => _slTpPnlBadgeDisplayModeConfigurationModel;
            set
            {
                SetProperty(ref _slTpPnlBadgeDisplayModeConfigurationModel, value, () =>
                {
                    GenericConfiguration.SlTpPnlBadgeDisplayMode = value.Type;
                });
            }
        }

        public BreakEvenStopStyleConfigurationModel BreakEvenStopStyleConfigurationModel
        {
            get => _breakEvenStopStyleConfigurationModel;
            set
            {
                SetProperty(ref _breakEvenStopStyleConfigurationModel, value, () =>
                {
                    GenericConfiguration.BreakEvenStopStyle = value.Type;
                });
            }
        }

        public ClusterHighlightBorderStyleConfigurationModel ClusterHighlightBorderStyleConfigurationModel
        {
            get => _сlusterHighlightBorderStyleConfigurationModel;
            set
            {
                SetProperty(ref _сlusterHighlightBorderStyleConfigurationModel, value, () =>
                {
                    GenericConfiguration.ClusterHighlightBorderStyle = value.Type;
                });
            }
        }

        public GeneratedPresetMathConfigurationModel GeneratedPresetMathConfigurationModel
        {
            get => _generatedPresetMathConfigurationModel;
            set
            {
                SetProperty(ref _generatedPresetMathConfigurationModel, value, () =>
                {
                    GenericConfiguration.GeneratedPresetMathType = value.Type;
                });
            }
        }

        /// <summary>
        /// The constructor fills each list once, with one model per value that Enum.GetValues
        /// returns, in that order. When a match exists, each selection property holds one of these
        /// listed objects, so the view's selected item is a member of its list.
        /// </summary>
        public ObservableCollection<TradeTickRenderConfigurationModel> TickRenderConfigurationModels { get; } = [];
        public ObservableCollection<TickClusterRenderConfigurationModel> TickClusterRenderConfigurationModels { get; } = [];
        public ObservableCollection<OrderBookRulerStyleConfigurationModel> RulerStyleConfigurationModels { get; } = [];
        public ObservableCollection<OrderBookLevelThicknessConfigurationModel> LevelThicknessConfigurationModels { get; } = [];
        public ObservableCollection<OrderBookPnlBarStyleConfigurationModel> PnlBarStyleConfigurationModels { get; } = [];
        public ObservableCollection<ClusterHighlightBorderStyleConfigurationModel> ClusterHighlightBorderStyleConfigurationModels { get; } = [];
        public ObservableCollection<GeneratedPresetMathConfigurationModel> GeneratedPresetMathConfigurationModels { get; } = [];
        public ObservableCollection<OrderBookPnlStyleConfigurationModel> OrderBookPnlStyleConfigurationModels { get; } = [];
        public ObservableCollection<OrderBookTradePanelPositionConfigurationModel> OrderBookTradePanelPositionConfigurationModels { get; } = [];
        public ObservableCollection<SlTpPnlBadgeDisplayModeConfigurationModel> SlTpPnlBadgeDisplayModeConfigurationModels { get; } = [];
        public ObservableCollection<BreakEvenStopStyleConfigurationModel> BreakEvenStopStyleConfigurationModels { get; } = [];

        /// <summary>
        /// Order matters here. The option lists are filled before the selections are resolved
        /// against them, the rows are built next, and the configuration handlers attach last.
        /// </summary>
        public OrderBookGenericConfigurationViewModel(
            AppConfiguration appConfiguration,
            IHandlingNotificationManager notificationManager)
            : base(
                appConfiguration,
                notificationManager)
        {
            // Re-raising each change under the same property name lets bindings to the forwarding
            // properties above update when the selector changes its own state.
            _defaultsScopeSelector.PropertyChanged += (_, e) => OnPropertyChanged(e.PropertyName!);
            // The selector decides when the rows are out of date; this view model only rebuilds
            // them.
            _defaultsScopeSelector.ActiveRowsRebuildRequested += RebuildActiveDefaultsRows;
            // Does nothing outside exchange scope. Inside it, GetCurrentMarketDefaults creates the
            // market entry if it is absent, and ResetAll then clears its volume settings. The
            // rebuild afterwards recreates the rows against the reset settings and raises the
            // visibility change for the reset button.
            _resetCurrentMarketVolumeDefaultsCommand = new RelayCommand(
                _ =>
                {
                    if (!IsExchangeScope)
                    {
                        return;
                    }

                    GetCurrentMarketDefaults().VolumeSettings.ResetAll();
                    RebuildActiveDefaultsRows();
                });

            // Each loop below wraps every defined value of one enum in its selectable model.
            foreach (var tickRenderType in Enum.GetValues<TradeTickRenderType>())
            {
                TickRenderConfigurationModels.Add(new TradeTickRenderConfigurationModel(tickRenderType));
            }

            foreach (var tickClusterRenderType in Enum.GetValues<TickClusterRenderType>())
            {
                TickClusterRenderConfigurationModels.Add(new TickClusterRenderConfigurationModel(tickClusterRenderType));
            }

            foreach (var rulerStyle in Enum.GetValues<OrderBookRulerStyle>())
            {
                RulerStyleConfigurationModels.Add(new OrderBookRulerStyleConfigurationModel(rulerStyle));
            }

            foreach (var levelThickness in Enum.GetValues<OrderBookLevelThickness>())
            {
                LevelThicknessConfigurationModels.Add(new OrderBookLevelThicknessConfigurationModel(levelThickness));
            }
        
            foreach (var pnlBarStyle in Enum.GetValues<OrderBookPnlBarStyle>())
            {
                PnlBarStyleConfigurationModels.Add(new OrderBookPnlBarStyleConfigurationModel(pnlBarStyle));
            }
        
            foreach (var clusterHighlightBorderStyle in Enum.GetValues<ClusterHighlightBorderStyle>())
            {
                ClusterHighlightBorderStyleConfigurationModels.Add(
                    new ClusterHighlightBorderStyleConfigurationModel(clusterHighlightBorderStyle));
            }

            foreach (var generatedPresetMathType in Enum.GetValues<GeneratedPresetMathType>())
            {
                GeneratedPresetMathConfigurationModels.Add(new GeneratedPresetMathConfigurationModel(generatedPresetMathType));
            }

            foreach (var orderBookPnlStyle in Enum.GetValues<OrderBookPnlStyle>())
            {
                OrderBookPnlStyleConfigurationModels.Add(
                    new OrderBookPnlStyleConfigurationModel(orderBookPnlStyle));
            }

            // This list is filled once but serves two selection properties, the trade quantities
            // position and the PnL position.
            foreach (var tradePanelPosition in Enum.GetValues<OrderBookTradePanelPosition>())
            {
                OrderBookTradePanelPositionConfigurationModels.Add(
                    new OrderBookTradePanelPositionConfigurationModel(tradePanelPosition));
            }

            foreach (var slTpPnlBadgeDisplayMode in Enum.GetValues<SlTpPnlBadgeDisplayMode>())
            {
                SlTpPnlBadgeDisplayModeConfigurationModels.Add(
                    new SlTpPnlBadgeDisplayModeConfigurationModel(slTpPnlBadgeDisplayMode));
            }

            foreach (var breakEvenStopStyle in Enum.GetValues<BreakEvenStopStyle>())
            {
                BreakEvenStopStyleConfigurationModels.Add(
                    new BreakEvenStopStyleConfigurationModel(breakEvenStopStyle));
            }
        
            // Resolves each stored setting to the instance in its list. The fallback runs only
            // when the stored value matches no listed model, such as a number that is not a
            // defined enum member, and the fallback instance is not added to the list.
            _tradeTickRenderConfigurationModel = TickRenderConfigurationModels
                .FirstOrDefault(m => m.Type == GenericConfiguration.TradeTickRenderType)
                                                             ?? new TradeTickRenderConfigurationModel(GenericConfiguration.TradeTickRenderType);
        
            _tickClusterRenderConfigurationModel = TickClusterRenderConfigurationModels
                .FirstOrDefault(m => m.Type == GenericConfiguration.TickClusterRenderType)
                                                   ?? new TickClusterRenderConfigurationModel(GenericConfiguration.TickClusterRenderType);
        
            _rulerStyleConfigurationModel = RulerStyleConfigurationModels
                .FirstOrDefault(m => m.Type == GenericConfiguration.RulerStyle)
                                            ?? new OrderBookRulerStyleConfigurationModel(GenericConfiguration.RulerStyle);
        
            _levelThicknessConfigurationModel = LevelThicknessConfigurationModels
                .FirstOrDefault(m => m.Type == GenericConfiguration.LevelThickness)
                                                    ?? new OrderBookLevelThicknessConfigurationModel(GenericConfiguration.LevelThickness);
        
            _pnlBarStyleConfigurationModel = PnlBarStyleConfigurationModels
                .FirstOrDefault(m => m.Type == GenericConfiguration.PnlBarStyle)
                                                 ?? new OrderBookPnlBarStyleConfigurationModel(GenericConfiguration.PnlBarStyle);
        
            _сlusterHighlightBorderStyleConfigurationModel = ClusterHighlightBorderStyleConfigurationModels
                .FirstOrDefault(m => m.Type == GenericConfiguration.ClusterHighlightBorderStyle)
                                                     ?? new ClusterHighlightBorderStyleConfigurationModel(GenericConfiguration.ClusterHighlightBorderStyle);
        
            _generatedPresetMathConfigurationModel = GeneratedPresetMathConfigurationModels
                .FirstOrDefault(m => m.Type == GenericConfiguration.GeneratedPresetMathType)
                                               ?? new GeneratedPresetMathConfigurationModel(GenericConfiguration.GeneratedPresetMathType);

            _orderBookPnlStyleConfigurationModel = OrderBookPnlStyleConfigurationModels
                .FirstOrDefault(m => m.Type == GenericConfiguration.OrderBookPnlStyle)
                                                         ?? new OrderBookPnlStyleConfigurationModel(GenericConfiguration.OrderBookPnlStyle);

            // Both panel positions search the same list, so equal stored values resolve to one
            // shared instance.
            _orderBookTradeQuantitiesPositionConfigurationModel = OrderBookTradePanelPositionConfigurationModels
                .FirstOrDefault(m => m.Type == GenericConfiguration.OrderBookTradeQuantitiesPosition)
                                                                       ?? new OrderBookTradePanelPositionConfigurationModel(
                                                                           GenericConfiguration.OrderBookTradeQuantitiesPosition);

            _orderBookPnlPositionConfigurationModel = OrderBookTradePanelPositionConfigurationModels
                .FirstOrDefault(m => m.Type == GenericConfiguration.OrderBookPnlPosition)
                                                          ?? new OrderBookTradePanelPositionConfigurationModel(
                                                              GenericConfiguration.OrderBookPnlPosition);

            _slTpPnlBadgeDisplayModeConfigurationModel = SlTpPnlBadgeDisplayModeConfigurationModels
                .FirstOrDefault(m => m.Type == GenericConfiguration.SlTpPnlBadgeDisplayMode)
                                                                   ?? new SlTpPnlBadgeDisplayModeConfigurationModel(
                                                                       GenericConfiguration.SlTpPnlBadgeDisplayMode);

            _breakEvenStopStyleConfigurationModel = BreakEvenStopStyleConfigurationModels
                .FirstOrDefault(m => m.Type == GenericConfiguration.BreakEvenStopStyle)
                                                     ?? new BreakEvenStopStyleConfigurationModel(
                                                         GenericConfiguration.BreakEvenStopStyle);
            // Builds the first set of rows for whatever scope the selector starts in. If that
            // scope is not global and carries no exchange, GetCurrentMarketKey throws and
            // construction fails.
            RebuildActiveDefaultsRows();
            // Dispose mirrors these three subscriptions. Without it, the configuration's events
            // keep referencing this view model.
            GenericConfiguration.PropertyChanged += OnGenericConfigurationPropertyChanged;
            GenericConfiguration.VolumeSettings.PropertyChanged += OnVolumeSettingsPropertyChanged;
            GenericConfiguration.MarketDefaultsReloaded += OnMarketDefaultsReloaded;
        }

        /// <summary>
        /// Realigns each selection with values changed in the configuration since the selection was
        /// last set. When an option's held Type differs from the stored value, the backing field is
        /// replaced with the matching listed model and a change is raised by hand. Options that
        /// already match raise nothing. Writing fields instead of properties keeps the setter
        /// callbacks from writing the same value back.
        /// </summary>
        public override void OnOpened()
        {
            // The comparison is by Type, not by instance. A fallback model created earlier is
            // therefore kept as long as its Type still equals the stored value.
            if (TickRenderConfigurationModel.Type != GenericConfiguration.TradeTickRenderType)
            {
                _tradeTickRenderConfigurationModel = TickRenderConfigurationModels
                    .FirstOrDefault(m => m.Type == GenericConfiguration.TradeTickRenderType)
                                                     ?? new TradeTickRenderConfigurationModel(GenericConfiguration.TradeTickRenderType);
            
                OnPropertyChanged(nameof(TickRenderConfigurationModel));
            }
        
            if (TickClusterRenderConfigurationModel.Type != GenericConfiguration.TickClusterRenderType)
            {
                _tickClusterRenderConfigurationModel = TickClusterRenderConfigurationModels
                    .FirstOrDefault(m => m.Type == GenericConfiguration.TickClusterRenderType)
                                                       ?? new TickClusterRenderConfigurationModel(GenericConfiguration.TickClusterRenderType);
            
                OnPropertyChanged(nameof(TickClusterRenderConfigurationModel));
            }
        
            if (RulerStyleConfigurationModel.Type != GenericConfiguration.RulerStyle)
            {
                _rulerStyleConfigurationModel = RulerStyleConfigurationModels
                    .FirstOrDefault(m => m.Type == GenericConfiguration.RulerStyle)
                                                ?? new OrderBookRulerStyleConfigurationModel(GenericConfiguration.RulerStyle);
            
                OnPropertyChanged(nameof(RulerStyleConfigurationModel));
            }
        
            if (LevelThicknessConfigurationModel.Type != GenericConfiguration.LevelThickness)
            {
                _levelThicknessConfigurationModel = LevelThicknessConfigurationModels
                    .FirstOrDefault(m => m.Type == GenericConfiguration.LevelThickness)
                                                    ?? new OrderBookLevelThicknessConfigurationModel(GenericConfiguration.LevelThickness);
            
                OnPropertyChanged(nameof(LevelThicknessConfigurationModel));
            }
        
            if (PnlBarStyleConfigurationModel.Type != GenericConfiguration.PnlBarStyle)
            {
                _pnlBarStyleConfigurationModel = PnlBarStyleConfigurationModels
                    .FirstOrDefault(m => m.Type == GenericConfiguration.PnlBarStyle)
                                                 ?? new OrderBookPnlBarStyleConfigurationModel(GenericConfiguration.PnlBarStyle);
            
                OnPropertyChanged(nameof(PnlBarStyleConfigurationModel));
            }
            
            if (ClusterHighlightBorderStyleConfigurationModel.Type != GenericConfiguration.ClusterHighlightBorderStyle)
            {
                _сlusterHighlightBorderStyleConfigurationModel = ClusterHighlightBorderStyleConfigurationModels
                    .FirstOrDefault(m => m.Type == GenericConfiguration.ClusterHighlightBorderStyle)
                                                                       ?? new ClusterHighlightBorderStyleConfigurationModel(GenericConfiguration.ClusterHighlightBorderStyle);
            
                OnPropertyChanged(nameof(ClusterHighlightBorderStyleConfigurationModel));
            }
            
            if (GeneratedPresetMathConfigurationModel.Type != GenericConfiguration.GeneratedPresetMathType)
            {
                _generatedPresetMathConfigurationModel = GeneratedPresetMathConfigurationModels
                    .FirstOrDefault(m => m.Type == GenericConfiguration.GeneratedPresetMathType)
                                                       ?? new GeneratedPresetMathConfigurationModel(GeneratedPresetMathType.Median);
            
                OnPropertyChanged(nameof(GeneratedPresetMathConfigurationModel));
            }

            if (OrderBookPnlStyleConfigurationModel.Type != GenericConfiguration.OrderBookPnlStyle)
            {
                _orderBookPnlStyleConfigurationModel = OrderBookPnlStyleConfigurationModels
                    .FirstOrDefault(m => m.Type == GenericConfiguration.OrderBookPnlStyle)
                                                 ?? new OrderBookPnlStyleConfigurationModel(GenericConfiguration.OrderBookPnlStyle);

                OnPropertyChanged(nameof(OrderBookPnlStyleConfigurationModel));
            }

            if (OrderBookTradeQuantitiesPositionConfigurationModel.Type != GenericConfiguration.OrderBookTradeQuantitiesPosition)
            {
                _orderBookTradeQuantitiesPositionConfigurationModel = OrderBookTradePanelPositionConfigurationModels
                    .FirstOrDefault(m => m.Type == GenericConfiguration.OrderBookTradeQuantitiesPosition)
                                                              ?? new OrderBookTradePanelPositionConfigurationModel(
                                                                  GenericConfiguration.OrderBookTradeQuantitiesPosition);

                OnPropertyChanged(nameof(OrderBookTradeQuantitiesPositionConfigurationModel));
            }

            if (OrderBookPnlPositionConfigurationModel.Type != GenericConfiguration.OrderBookPnlPosition)
            {
                _orderBookPnlPositionConfigurationModel = OrderBookTradePanelPositionConfigurationModels
                    .FirstOrDefault(m => m.Type == GenericConfiguration.OrderBookPnlPosition)
                                                   ?? new OrderBookTradePanelPositionConfigurationModel(
                                                       GenericConfiguration.OrderBookPnlPosition);

                OnPropertyChanged(nameof(OrderBookPnlPositionConfigurationModel));
            }

            if (SlTpPnlBadgeDisplayModeConfigurationModel.Type != GenericConfiguration.SlTpPnlBadgeDisplayMode)
            {
                _slTpPnlBadgeDisplayModeConfigurationModel = SlTpPnlBadgeDisplayModeConfigurationModels
                    .FirstOrDefault(m => m.Type == GenericConfiguration.SlTpPnlBadgeDisplayMode)
                                                    ?? new SlTpPnlBadgeDisplayModeConfigurationModel(
                                                        GenericConfiguration.SlTpPnlBadgeDisplayMode);

                OnPropertyChanged(nameof(SlTpPnlBadgeDisplayModeConfigurationModel));
            }

            if (BreakEvenStopStyleConfigurationModel.Type != GenericConfiguration.BreakEvenStopStyle)
            {
                _breakEvenStopStyleConfigurationModel = BreakEvenStopStyleConfigurationModels
                    .FirstOrDefault(m => m.Type == GenericConfiguration.BreakEvenStopStyle)
                                                 ?? new BreakEvenStopStyleConfigurationModel(
                                                     GenericConfiguration.BreakEvenStopStyle);

                OnPropertyChanged(nameof(BreakEvenStopStyleConfigurationModel));
            }
        }

        /// <summary>
        /// Detaches from the configuration first, then disposes the rows, which also drops the
        /// market settings subscription. The base class cleans up last.
        /// </summary>
        public override void Dispose()
        {
            GenericConfiguration.PropertyChanged -= OnGenericConfigurationPropertyChanged;
            GenericConfiguration.VolumeSettings.PropertyChanged -= OnVolumeSettingsPropertyChanged;
            GenericConfiguration.MarketDefaultsReloaded -= OnMarketDefaultsReloaded;
            DisposeActiveRows();
            base.Dispose();
        }

        /// <summary>
        /// Reacts only to FillClusterByLargestVolume; every other property name returns at once.
        /// For example, when the flag turns true, each current row gets SetClusterFillHidden(true).
        /// RebuildActiveDefaultsRows applies the same flag to rows built later, so the two paths
        /// together keep every row in step.
        /// </summary>
        private void OnGenericConfigurationPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(OrderBookGenericConfiguration.FillClusterByLargestVolume))
            {
                return;
            }

            var hidden = GenericConfiguration.FillClusterByLargestVolume;
            foreach (var row in ActiveVolumeThresholdRows)
            {
                row.SetClusterFillHidden(hidden);
            }
        }

        /// <summary>
        /// Fires for changes to the global volume settings. These are the active settings in global
        /// scope and the fallback in market scope, so rows in either scope recompute their
        /// effective values. Market settings changes come through the separate subscription
        /// instead.
        /// </summary>
        private void OnVolumeSettingsPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            foreach (var row in ActiveVolumeThresholdRows)
            {
                row.RefreshEffectiveValues();
            }
        }

        /// <summary>
        /// Rebuilding rather than refreshing looks up the market entry again and resubscribes to
        /// its current settings object.
        /// </summary>
        private void OnMarketDefaultsReloaded()
        {
            RebuildActiveDefaultsRows();
        }

        /// <summary>
        /// Throws InvalidOperationException when no scope is selected or the selected scope's
        /// ExchangeType is null. Otherwise it pairs that exchange with SelectedMarket; switching
        /// the market alone gives a different key for the same exchange.
        /// </summary>
        private OrderBookMarketDefaultsKey GetCurrentMarketKey()
        {
            var exchange = SelectedDefaultsScope?.ExchangeType
                           ?? throw new InvalidOperationException("Exchange scope is not selected.");

            return new OrderBookMarketDefaultsKey(exchange, SelectedMarket);
        }

        /// <summary>
        /// The counterpart of GetCurrentMarketDefaults that neither throws nor goes through
        /// GetOrCreateMarketDefaults. A property getter can call it without side effects on the
        /// market entries.
        /// </summary>
        private OrderBookMarketDefaultsConfigurationModel? TryGetCurrentMarketDefaults()
        {
            // The property pattern null-checks both the scope and its ExchangeType and unwraps the
            // exchange in one step.
            if (SelectedDefaultsScope?.ExchangeType is not { } exchange)
            {
                return null;
            }

            var key = new OrderBookMarketDefaultsKey(exchange, SelectedMarket);
            return GenericConfiguration.TryGetMarketDefaults(key);
        }

        /// <summary>
        /// Throws through GetCurrentMarketKey when no exchange is selected; otherwise it returns
        /// the stored entry or a newly created one.
        /// </summary>
        private OrderBookMarketDefaultsConfigurationModel GetCurrentMarketDefaults()
        {
            return GenericConfiguration.GetOrCreateMarketDefaults(GetCurrentMarketKey());
        }

        /// <summary>
        /// Drops the market subscription first, then disposes every row and empties the collection.
        /// After this call no row and no market handler remain, and the configuration handlers
        /// iterate an empty list.
        /// </summary>
        private void DisposeActiveRows()
        {
            UnsubscribeActiveMarketSettings();
            foreach (var row in ActiveVolumeThresholdRows)
            {
                row.Dispose();
            }

            ActiveVolumeThresholdRows.Clear();
        }

        /// <summary>
        /// Rebuilds from scratch, because the settings object the rows edit changes with scope and
        /// market. In global scope the rows edit the global settings and have no fallback. In any
        /// other scope they edit the market's settings and fall back to the global ones, and the
        /// market entry is created if missing and watched for changes.
        /// </summary>
        private void RebuildActiveDefaultsRows()
        {
            DisposeActiveRows();

            OrderBookVolumeSettings activeSettings;
            OrderBookVolumeSettings? fallbackSettings;

            if (IsGlobalScope)
            {
                activeSettings = GenericConfiguration.VolumeSettings;
                fallbackSettings = null;
            }
            else
            {
                // Needs an exchange on the selected scope; GetCurrentMarketKey throws otherwise.
                var marketDefaults = GetCurrentMarketDefaults();
                activeSettings = marketDefaults.VolumeSettings;
                fallbackSettings = GenericConfiguration.VolumeSettings;
                // DisposeActiveRows above has already removed the previous market subscription, so
                // at most one stays attached.
                SubscribeActiveMarketSettings(activeSettings);
            }

            foreach (var field in OrderBookDefaultsFields.VolumeThresholds)
            {
                // fallbackSettings is null only in global scope, where CreateGlobal is chosen. The
                // null-forgiving operator therefore holds in the CreateMarket branch.
                var row = IsGlobalScope
                    ? OrderBookVolumeThresholdRowViewModel.CreateGlobal(field, activeSettings)
                    : OrderBookVolumeThresholdRowViewModel.CreateMarket(
                        field,
                        activeSettings,
                        fallbackSettings!);
                // New rows start with the current flag, because
                // OnGenericConfigurationPropertyChanged only reaches rows that already exist.
                row.SetClusterFillHidden(GenericConfiguration.FillClusterByLargestVolume);
                ActiveVolumeThresholdRows.Add(row);
            }

            // A new scope or market changes which entry the reset visibility reads, so the change
            // is raised once all rows are in place.
            OnPropertyChanged(nameof(IsCurrentMarketVolumeDefaultsResetVisible));
        }

        /// <summary>
        /// Stores both the settings and the delegate so UnsubscribeActiveMarketSettings can detach
        /// that same delegate. A second lambda would be a separate delegate and would not remove
        /// this one.
        /// </summary>
        private void SubscribeActiveMarketSettings(OrderBookVolumeSettings settings)
        {
            _activeMarketVolumeSettings = settings;
            // A market edit changes the rows' effective values and can flip the settings between
            // empty and non-empty. The handler therefore re-raises the reset visibility as well as
            // refreshing the rows.
            _activeMarketVolumeSettingsChangedHandler = (_, _) =>
            {
                foreach (var row in ActiveVolumeThresholdRows)
                {
                    row.RefreshEffectiveValues();
                }

                OnPropertyChanged(nameof(IsCurrentMarketVolumeDefaultsResetVisible));
            };
            _activeMarketVolumeSettings.PropertyChanged += _activeMarketVolumeSettingsChangedHandler;
        }

        /// <summary>
        /// With nothing subscribed, this only clears fields that are already null.
        /// DisposeActiveRows can therefore call it on every rebuild and on Dispose.
        /// </summary>
        private void UnsubscribeActiveMarketSettings()
        {
            if (_activeMarketVolumeSettings is not null && _activeMarketVolumeSettingsChangedHandler is not null)
            {
                _activeMarketVolumeSettings.PropertyChanged -= _activeMarketVolumeSettingsChangedHandler;
            }

            _activeMarketVolumeSettings = null;
            _activeMarketVolumeSettingsChangedHandler = null;
        }
    }
}
