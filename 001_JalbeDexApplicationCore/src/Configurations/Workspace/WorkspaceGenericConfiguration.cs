/*
 * Holds workspace-wide settings for aggregated sets, level-triggered highlighting and window
 * layout, and converts them to and from the list of typed option records in a
 * WorkspaceConfigurationDTO. Most properties store through SetProperty from the base class; the
 * exchange order, repeat count and compression percent setters normalize their input first. Once
 * InitConfigurationAreaChanged has run, every PropertyChanged is forwarded as
 * ConfigurationAreaChanged carrying the WorkspaceGeneric area type. The allowed exchange/market
 * set has a plain private setter, so its changes reach listeners only through
 * NotifyAggregatedExchangeMarketTypesChanged. Load reads each option with a fallback value and
 * converts an exchange-only list into the key-based set, Save writes seventeen options, and Reset
 * copies the defaults of a fresh instance.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Configurations.Workspace
{
    public class WorkspaceGenericConfiguration : NotifyPropertyChangedBase, IWorkspaceConfigurationSavable
    {
        /// <summary>
        /// Fixed area type returned by ConfigurationAreaType and sent with every
        /// ConfigurationAreaChanged event.
        /// </summary>
        private readonly SavableConfigurationType _configurationAreaType = SavableConfigurationType.WorkspaceGeneric;

        #region Properties
        /// <summary>
        /// Starts with every CommonExchangeType paired with both Spot and Futures, so three enum
        /// values give six keys. The getter hands out the live HashSet, which callers can edit in
        /// place. The setter assigns directly with no PropertyChanged.
        /// </summary>
        private HashSet<ExchangeAndMarketTypeKey> _allowedAggregatedExchangeMarketTypes = EnsureDefaultExchangeMarketTypes();
        public HashSet<ExchangeAndMarketTypeKey> AllowedAggregatedExchangeMarketTypes
        {
            get => _allowedAggregatedExchangeMarketTypes;
            private set => _allowedAggregatedExchangeMarketTypes = value;
        }

        /// <summary>
        /// Starts in enum declaration order. Every assignment passes through EnsureAllPresent, so
        /// the stored list always holds each defined CommonExchangeType exactly once.
        /// </summary>
        private List<CommonExchangeType> _aggregatedSetExchangeOrder = EnsureDefaultOrder();
        public List<CommonExchangeType> AggregatedSetExchangeOrder
        {
            get => _aggregatedSetExchangeOrder;
            set => SetProperty(ref _aggregatedSetExchangeOrder, EnsureAllPresent(value));
        }

        private bool _aggregatedSetIsFuturesFirstByDefault = true;
        public bool AggregatedSetIsFuturesFirstByDefault
        {
            get => _aggregatedSetIsFuturesFirstByDefault;
            set => SetProperty(ref _aggregatedSetIsFuturesFirstByDefault, value);
        }

        private bool _isChartIncludedInAggregatedSet = true;
        public bool IsChartIncludedInAggregatedSet
        {
            get => _isChartIncludedInAggregatedSet;
            set => SetProperty(ref _isChartIncludedInAggregatedSet, value);
        }

        private bool _isOrderBookIncludedInAggregatedSet = true;
        public bool IsOrderBookIncludedInAggregatedSet
        {
            get => _isOrderBookIncludedInAggregatedSet;
            set => SetProperty(ref _isOrderBookIncludedInAggregatedSet, value);
        }

        private bool _enableLevelTriggeredInstrumentHighlight = true;
        public bool EnableLevelTriggeredInstrumentHighlight
        {
            get => _enableLevelTriggeredInstrumentHighlight;
            set => SetProperty(ref _enableLevelTriggeredInstrumentHighlight, value);
        }

        private bool _enableLevelTriggeredTabHighlight = true;
        public bool EnableLevelTriggeredTabHighlight
        {
            get => _enableLevelTriggeredTabHighlight;
            set => SetProperty(ref _enableLevelTriggeredTabHighlight, value);
        }

        /// <summary>
        /// The only level-triggered flag that starts false; Load also falls back to false for it.
        /// </summary>
        private bool _enableLevelTriggeredTabOpen;
        public bool EnableLevelTriggeredTabOpen
        {
            get => _enableLevelTriggeredTabOpen;
            set => SetProperty(ref _enableLevelTriggeredTabOpen, value);
        }

        private int _levelTriggeredHighlightRepeatCount = 3;
        public int LevelTriggeredHighlightRepeatCount
        {
            get => _levelTriggeredHighlightRepeatCount;
            // Values are clamped to the range 1 to 10, so 0 is stored as 1 and 25 as 10. Values
            // assigned by Load and Reset are clamped too.
            set => SetProperty(
                ref _levelTriggeredHighlightRepeatCount,
                Math.Clamp(value, 1, 10));
        }

        /// <summary>
        /// Left at the enum's zero value on construction, which is what Reset copies. Load passes
        /// Windowed as its fallback instead.
        /// </summary>
        private WindowDisplayMode _windowDisplayMode;
        public WindowDisplayMode WindowDisplayMode
        {
            get => _windowDisplayMode;
            set => SetProperty(ref _windowDisplayMode, value);
        }

        /// <summary>
        /// Left at the enum's zero value on construction, which Reset copies. Load passes Bottom as
        /// its fallback.
        /// </summary>
        private ChartPosition _chartPosition;
        public ChartPosition ChartPosition
        {
            get => _chartPosition;
            set => SetProperty(ref _chartPosition, value);
        }

        private bool _isBottomPanelHidden;
        public bool IsBottomPanelHidden
        {
            get => _isBottomPanelHidden;
            set => SetProperty(ref _isBottomPanelHidden, value);
        }

        private bool _isTitleBarHidden;
        public bool IsTitleBarHidden
        {
            get => _isTitleBarHidden;
            set => SetProperty(ref _isTitleBarHidden, value);
        }

        private bool _isChartTopPanelGloballyHidden;
        public bool IsChartTopPanelGloballyHidden
        {
            get => _isChartTopPanelGloballyHidden;
            set => SetProperty(ref _isChartTopPanelGloballyHidden, value);
        }

        private bool _autoSwitchToAggregatedSetTab = true;
        public bool AutoSwitchToAggregatedSetTab
        {
            get => _autoSwitchToAggregatedSetTab;
            set => SetProperty(ref _autoSwitchToAggregatedSetTab, value);
        }

        private bool _replaceExistingAggregatedSetTab = true;
        public bool ReplaceExistingAggregatedSetTab
        {
            get => _replaceExistingAggregatedSetTab;
            set => SetProperty(ref _replaceExistingAggregatedSetTab, value);
        }

        private decimal _aggregatedSetOrderBookCompressionPercent = 1.0m;
        public decimal AggregatedSetOrderBookCompressionPercent
        {
            get => _aggregatedSetOrderBookCompressionPercent;
            // Every assigned value, including those from Load and Reset, goes through
            // OrderBookPresetsUtilities.ValidateLimitedZeroPercent before it is stored.
            set => SetProperty(
                ref _aggregatedSetOrderBookCompressionPercent,
                OrderBookPresetsUtilities.ValidateLimitedZeroPercent(value));
        }

        #endregion

        #region Initialization
        /// <summary>
        /// All defaults come from field initializers. Construction does not subscribe to
        /// PropertyChanged, so ConfigurationAreaChanged is not raised for property edits until
        /// InitConfigurationAreaChanged is called.
        /// </summary>
        public WorkspaceGenericConfiguration()
        {
        }

        /// <summary>
        /// Creates a HashSet containing a Spot and a Futures key for every CommonExchangeType.
        /// </summary>
        private static HashSet<ExchangeAndMarketTypeKey> EnsureDefaultExchangeMarketTypes()
        {
            var result = new HashSet<ExchangeAndMarketTypeKey>();
            foreach (var commonExchangeType in Enum.GetValues<CommonExchangeType>())
            {
                result.Add(new ExchangeAndMarketTypeKey(ExchangeType: commonExchangeType, MarketType: MarketType.Spot));
                result.Add(new ExchangeAndMarketTypeKey(ExchangeType: commonExchangeType, MarketType: MarketType.Futures));
            }

            return result;
        }

        /// <summary>
        /// Returns a new list on each call, so instances never share the default order.
        /// </summary>
        private static List<CommonExchangeType> EnsureDefaultOrder()
        {
            return Enum.GetValues<CommonExchangeType>().ToList();
        }

        /// <summary>
        /// Keeps the caller's order for distinct values the enum defines, drops repeats and
        /// undefined values, then appends any missing values in declaration order. With enum values
        /// A, B, C, the input [C, C, (CommonExchangeType)99] gives [C, A, B]. A null input gives
        /// the full declaration order. The result is always a new list, so the caller's list is
        /// never stored.
        /// </summary>
        private static List<CommonExchangeType> EnsureAllPresent(List<CommonExchangeType> source)
        {
            var allValues = Enum.GetValues<CommonExchangeType>();
            var seen = new List<CommonExchangeType>(allValues.Length);

            if (source is not null)
            {
                foreach (var value in source)
                {
                    // Array.IndexOf rejects integers cast to CommonExchangeType that are not
                    // defined members.
                    if (!seen.Contains(value) && Array.IndexOf(allValues, value) >= 0)
                    {
                        seen.Add(value);
                    }
                }
            }

            // This pass makes the result complete even when the source is null, empty or holds
            // only invalid values.
            foreach (var value in allValues)
            {
                if (!seen.Contains(value))
                {
                    seen.Add(value);
                }
            }

            return seen;
        }

        #endregion

        /// <summary>
        /// Needed because the allowed set's private setter and in-place edits to its HashSet bypass
        /// SetProperty, so the PropertyChanged forwarding never sees them. It raises the event
        /// whether or not InitConfigurationAreaChanged has run.
        /// </summary>
        public void NotifyAggregatedExchangeMarketTypesChanged()
        {
            ConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);
        }

        #region IConfigurationSavableBase Members

        public SavableConfigurationType ConfigurationAreaType => _configurationAreaType;

        public event EventHandler<SavableConfigurationType>? ConfigurationAreaChanged;
        /// <summary>
        /// Removing the handler before adding it leaves exactly one subscription. Without that,
        /// repeated calls would raise ConfigurationAreaChanged several times for one property
        /// change.
        /// </summary>
        public void InitConfigurationAreaChanged()
        {
            UnubscribeConfigurationAreaChanged();
            SubscribeConfigurationAreaChanged();
        }

        private void SubscribeConfigurationAreaChanged()
        {
            this.PropertyChanged += OnChildPropertyChanged;
        }

        private void UnubscribeConfigurationAreaChanged()
        {
            this.PropertyChanged -= OnChildPropertyChanged;
        }

        /// <summary>
        /// Ignores which property changed; any change is reported as a change to the whole
        /// WorkspaceGeneric area.
        /// </summary>
        private void OnChildPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);
        }
        #endregion

        #region IConfigurationOptionsSavable Members

        public void Load(WorkspaceConfigurationDTO dto)
        {
            // A null DTO or null option list leaves every current value untouched.
            if (dto?.WorkspaceOptions == null) return;

            // Each read below passes its fallback value first, then the option key, then this
            // dictionary.
            var typed = ConfigurationOptionsMapper.OptionsToDictionary(dto.WorkspaceOptions);

            // AllowedAggregatedExchangeMarketTypes: try new key-based format first, then old enum format for migration
            var allowedTypes = ConfigurationOptionsMapper.GetTypedValue<HashSet<ExchangeAndMarketTypeKey>?>(OptionType.WorkspaceAllowedAggregatedExchangesSet, typed);
            // A missing or empty key-based set is not applied, so the current set is kept unless
            // the exchange-list reading below yields entries.
            if (allowedTypes != null && allowedTypes.Count > 0)
            {
                AllowedAggregatedExchangeMarketTypes = allowedTypes;
            }
            else
            {
                // Migration from old CommonExchangeType (without MarketType)
                var exchangeList = ConfigurationOptionsMapper.GetTypedValue<List<CommonExchangeType>?>(OptionType.WorkspaceAllowedAggregatedExchangesSet, typed);
                // The same option key is read again as a plain exchange list. Each listed exchange
                // becomes two keys, so [X, Y] gives {(X, Spot), (X, Futures), (Y, Spot), (Y,
                // Futures)}. An empty list leaves the current set in place.
                if (exchangeList != null && exchangeList.Count > 0)
                {
                    var migratedSet = new HashSet<ExchangeAndMarketTypeKey>();
                    foreach (var commonExchangeType in exchangeList)
                    {
                        migratedSet.Add(new ExchangeAndMarketTypeKey(ExchangeType: commonExchangeType, MarketType: MarketType.Spot));
                        migratedSet.Add(new ExchangeAndMarketTypeKey(ExchangeType: commonExchangeType, MarketType: MarketType.Futures));
                    }
                    AllowedAggregatedExchangeMarketTypes = migratedSet;
                }
            }
            // These assignments go through the public setters, so each changed value raises
            // PropertyChanged and, if subscribed, one ConfigurationAreaChanged per changed
            // property. The fallbacks mirror the field initializers, apart from WindowDisplayMode
            // and ChartPosition.
            IsChartIncludedInAggregatedSet = ConfigurationOptionsMapper.GetTypedValue(true, OptionType.WorkspaceAggregatedSetIncludeChart, typed);
            IsOrderBookIncludedInAggregatedSet = ConfigurationOptionsMapper.GetTypedValue(true, OptionType.WorkspaceAggregatedSetIncludeOrderBook, typed);
            EnableLevelTriggeredInstrumentHighlight = ConfigurationOptionsMapper.GetTypedValue(true, OptionType.WorkspaceEnableLevelTriggeredInstrumentHighlight, typed);
            EnableLevelTriggeredTabHighlight = ConfigurationOptionsMapper.GetTypedValue(true, OptionType.WorkspaceEnableLevelTriggeredTabHighlight, typed);
            EnableLevelTriggeredTabOpen = ConfigurationOptionsMapper.GetTypedValue(false, OptionType.WorkspaceEnableLevelTriggeredTabOpen, typed);
            // A stored count outside 1 to 10 is clamped by the setter rather than taken as is.
            LevelTriggeredHighlightRepeatCount = ConfigurationOptionsMapper.GetTypedValue(3, OptionType.WorkspaceLevelTriggeredHighlightRepeatCount, typed);
            WindowDisplayMode = ConfigurationOptionsMapper.GetTypedValue(WindowDisplayMode.Windowed, OptionType.WorkspaceWindowDisplayMode, typed);
            ChartPosition = ConfigurationOptionsMapper.GetTypedValue(ChartPosition.Bottom, OptionType.WorkspaceAggregatedSetChartPosition, typed);
            IsBottomPanelHidden = ConfigurationOptionsMapper.GetTypedValue(false, OptionType.WorkspaceIsBottomPanelHidden, typed);
            AutoSwitchToAggregatedSetTab = ConfigurationOptionsMapper.GetTypedValue(true, OptionType.WorkspaceAutoSwitchToAggregatedSetTab, typed);
            ReplaceExistingAggregatedSetTab = ConfigurationOptionsMapper.GetTypedValue(true, OptionType.WorkspaceReplaceExistingAggregatedSetTab, typed);
            AggregatedSetOrderBookCompressionPercent = ConfigurationOptionsMapper.GetTypedValue(1.0m, OptionType.WorkspaceAggregatedSetOrderBookCompressionPercent, typed);
            IsTitleBarHidden = ConfigurationOptionsMapper.GetTypedValue(false, OptionType.WorkspaceIsTitleBarHidden, typed);
            IsChartTopPanelGloballyHidden = ConfigurationOptionsMapper.GetTypedValue(false, OptionType.WorkspaceIsChartTopPanelGloballyHidden, typed);
            // Uses the current order as its fallback. The setter's EnsureAllPresent then appends
            // enum values absent from the saved list and drops values the enum no longer defines.
            AggregatedSetExchangeOrder = ConfigurationOptionsMapper.GetTypedValue(AggregatedSetExchangeOrder, OptionType.WorkspaceAggregatedSetExchangeOrder, typed);
            AggregatedSetIsFuturesFirstByDefault = ConfigurationOptionsMapper.GetTypedValue(true, OptionType.WorkspaceAggregatedSetIsFuturesFirstByDefault, typed);
        }

        public WorkspaceConfigurationDTO Save()
        {
            var dto = new WorkspaceConfigurationDTO();

            // Capacity hint equal to the number of entries below; it keeps the list from
            // reallocating while it is filled.
            const int optionCount = 17;

            // Each entry must use the same OptionType that Load reads, or its value will not
            // survive a save and load.
            dto.WorkspaceOptions = new List<OptionDTO>(optionCount)
            {
                // AllowedAggregatedExchangeMarketTypesSet — saved in new key-based format
                ConfigurationOptionsMapper.CreateOption(AllowedAggregatedExchangeMarketTypes, OptionType.WorkspaceAllowedAggregatedExchangesSet),
                ConfigurationOptionsMapper.CreateOption(IsChartIncludedInAggregatedSet, OptionType.WorkspaceAggregatedSetIncludeChart),
                ConfigurationOptionsMapper.CreateOption(IsOrderBookIncludedInAggregatedSet, OptionType.WorkspaceAggregatedSetIncludeOrderBook),
                ConfigurationOptionsMapper.CreateOption(EnableLevelTriggeredInstrumentHighlight, OptionType.WorkspaceEnableLevelTriggeredInstrumentHighlight),
                ConfigurationOptionsMapper.CreateOption(EnableLevelTriggeredTabHighlight, OptionType.WorkspaceEnableLevelTriggeredTabHighlight),
                ConfigurationOptionsMapper.CreateOption(EnableLevelTriggeredTabOpen, OptionType.WorkspaceEnableLevelTriggeredTabOpen),
                ConfigurationOptionsMapper.CreateOption(LevelTriggeredHighlightRepeatCount, OptionType.WorkspaceLevelTriggeredHighlightRepeatCount),
                ConfigurationOptionsMapper.CreateOption(WindowDisplayMode, OptionType.WorkspaceWindowDisplayMode),
                ConfigurationOptionsMapper.CreateOption(ChartPosition, OptionType.WorkspaceAggregatedSetChartPosition),
                ConfigurationOptionsMapper.CreateOption(IsBottomPanelHidden, OptionType.WorkspaceIsBottomPanelHidden),
                ConfigurationOptionsMapper.CreateOption(AutoSwitchToAggregatedSetTab, OptionType.WorkspaceAutoSwitchToAggregatedSetTab),
                ConfigurationOptionsMapper.CreateOption(ReplaceExistingAggregatedSetTab, OptionType.WorkspaceReplaceExistingAggregatedSetTab),
                ConfigurationOptionsMapper.CreateOption(AggregatedSetOrderBookCompressionPercent, OptionType.WorkspaceAggregatedSetOrderBookCompressionPercent),
                ConfigurationOptionsMapper.CreateOption(IsTitleBarHidden, OptionType.WorkspaceIsTitleBarHidden),
                ConfigurationOptionsMapper.CreateOption(IsChartTopPanelGloballyHidden, OptionType.WorkspaceIsChartTopPanelGloballyHidden),
                ConfigurationOptionsMapper.CreateOption(AggregatedSetExchangeOrder, OptionType.WorkspaceAggregatedSetExchangeOrder),
                ConfigurationOptionsMapper.CreateOption(AggregatedSetIsFuturesFirstByDefault, OptionType.WorkspaceAggregatedSetIsFuturesFirstByDefault)
            };

            return dto;
        }

        /// <summary>
        /// Values are reassigned one by one through the setters, so listeners can receive a
        /// separate ConfigurationAreaChanged for each property that actually changes.
        /// </summary>
        public void Reset()
        {
            // Replaced with a freshly built default set through the plain setter, so this step
            // raises no PropertyChanged or area event on its own.
            AllowedAggregatedExchangeMarketTypes = EnsureDefaultExchangeMarketTypes();

            // A fresh instance supplies the field-initializer defaults, so they are defined in one
            // place. It is never subscribed, and building it raises nothing.
            var defaultConfig = new WorkspaceGenericConfiguration();
            IsChartIncludedInAggregatedSet = defaultConfig.IsChartIncludedInAggregatedSet;
            IsOrderBookIncludedInAggregatedSet = defaultConfig.IsOrderBookIncludedInAggregatedSet;
            EnableLevelTriggeredInstrumentHighlight = defaultConfig.EnableLevelTriggeredInstrumentHighlight;
            EnableLevelTriggeredTabHighlight = defaultConfig.EnableLevelTriggeredTabHighlight;
            EnableLevelTriggeredTabOpen = defaultConfig.EnableLevelTriggeredTabOpen;
            // Already within 1 to 10, so the clamp leaves the default of 3 unchanged.
            LevelTriggeredHighlightRepeatCount = defaultConfig.LevelTriggeredHighlightRepeatCount;
            WindowDisplayMode = defaultConfig.WindowDisplayMode;
            ChartPosition = defaultConfig.ChartPosition;
            IsBottomPanelHidden = defaultConfig.IsBottomPanelHidden;
            AutoSwitchToAggregatedSetTab = defaultConfig.AutoSwitchToAggregatedSetTab;
            ReplaceExistingAggregatedSetTab = defaultConfig.ReplaceExistingAggregatedSetTab;
            AggregatedSetOrderBookCompressionPercent = defaultConfig.AggregatedSetOrderBookCompressionPercent;
            IsTitleBarHidden = defaultConfig.IsTitleBarHidden;
            IsChartTopPanelGloballyHidden = defaultConfig.IsChartTopPanelGloballyHidden;
            // The setter runs EnsureAllPresent, which returns a new list, so this instance does
            // not share its order list with the temporary one.
            AggregatedSetExchangeOrder = defaultConfig.AggregatedSetExchangeOrder;
            AggregatedSetIsFuturesFirstByDefault = defaultConfig.AggregatedSetIsFuturesFirstByDefault;
        }

        #endregion
    }
}
