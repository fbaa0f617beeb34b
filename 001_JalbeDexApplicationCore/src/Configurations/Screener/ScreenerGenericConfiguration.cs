/*
 * Holds the screener's global settings (font size, text-to-speech flags and voice, filtered
 * currency pairs) and one market configuration per supported exchange and market type, and turns
 * changes in any of them into change events. Events from the market configurations flow up through
 * the Notify methods, which refresh the cached IsAnyNotificationEnabled and IsAnyMarketEnabled
 * flags before re-raising them. Load, Reset and InitConfigurationAreaChanged unhook all handlers
 * first, apply their changes quietly and then hook them up again, so bulk updates do not raise one
 * event per property. Saved pairs are kept as pending keys until LoadCurrencyPairs can resolve
 * them, and Save writes those back alongside the resolved pairs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Configurations.Screener
{
    /// <summary>
    /// 스크리너 전역 설정. 폰트 크기와 TTS 알림 옵션은 전역 옵션으로 두고,
    /// 거래소/마켓별 설정은 <see cref="ScreenerMarketConfiguration"/>에서 제어한다.
    /// </summary>
    public class ScreenerGenericConfiguration : NotifyPropertyChangedBase, IScreenerConfigurationSavable
    {
        /// <summary>
        /// Default is 12; Reset reads it back through a fresh instance, so changing this value also
        /// changes what Reset restores.
        /// </summary>
        private int _fontSize = 12;
        private bool _speakOnDensityNearby;
        private bool _speakOnRuleAlerts;
        private bool _speakOnNewDensity;
        private string _ttsVoiceName = string.Empty;
        private EnhancedObservableCollection<CurrencyPair> _filteredCurrencyPairs = new();
        private Dictionary<CommonExchangeType, Dictionary<MarketType, ScreenerMarketConfiguration>> _marketConfigurations = new();
        /// <summary>
        /// Gates the three Notify methods: false while handlers are detached during Load and Reset,
        /// true again once they are attached.
        /// </summary>
        private bool _shouldTrigger = true;
        private bool _isAnyNotificationEnabled;
        /// <summary>
        /// Starts true so RefreshIsAnyMarketEnabled only reports a change when the computed value
        /// turns false or later changes again.
        /// </summary>
        private bool _isAnyMarketEnabled = true;
        /// <summary>
        /// Keys read from saved settings that have not yet been turned into CurrencyPair objects;
        /// Save writes them back, so they survive a save and load.
        /// </summary>
        private List<CurrencyPairKey> _currencyPairsReadyForLoading = [];

        private readonly SavableConfigurationType _configurationAreaType = SavableConfigurationType.ScreenerGeneric;

        public ScreenerGenericConfiguration()
        {
            // Initialize default market configurations
            foreach (CommonExchangeType exchangeType in ExchangeUtils.JalbeDexScreenerSupportedExchanges)
            {
                // Every supported exchange gets both a Spot and a Futures entry, so lookups by
                // either market type find a configuration unless Load or a setter replaces the
                // dictionary.
                InitializeDefaultMarketConfigurationFor(exchangeType, MarketType.Spot);
                InitializeDefaultMarketConfigurationFor(exchangeType, MarketType.Futures);
            }

            // No handlers are attached yet; change events start only after
            // InitConfigurationAreaChanged or Load runs.
            RefreshIsAnyNotificationEnabled();
            RefreshIsAnyMarketEnabled();
        }

        public int FontSize
        {
            get => _fontSize;
            // Values below 8 are raised to 8, so 5 is stored as 8 and 14 stays 14;
            // OnFontSizeChanged is passed as the callback that raises FontSizeChanged.
            set => SetProperty(ref _fontSize, value < 8 ? 8 : value, OnFontSizeChanged);
        }

        public event Action? FontSizeChanged;

        // TTS 알림 옵션
        public bool SpeakOnDensityNearby { get => _speakOnDensityNearby; set => SetProperty(ref _speakOnDensityNearby, value); }
        public bool SpeakOnRuleAlerts { get => _speakOnRuleAlerts; set => SetProperty(ref _speakOnRuleAlerts, value); }
        public bool SpeakOnNewDensity { get => _speakOnNewDensity; set => SetProperty(ref _speakOnNewDensity, value); }
        public string TtsVoiceName { get => _ttsVoiceName; set => SetProperty(ref _ttsVoiceName, value ?? string.Empty); }

        public EnhancedObservableCollection<CurrencyPair> FilteredCurrencyPairs
        {
            get => _filteredCurrencyPairs;
            // Replacing the collection raises no event and does not move the CollectionChanged
            // handler; call InitConfigurationAreaChanged afterwards so the new collection is
            // watched.
            set { _filteredCurrencyPairs = value; }
        }

        public Dictionary<CommonExchangeType, Dictionary<MarketType, ScreenerMarketConfiguration>> MarketConfigurations
        {
            get => _marketConfigurations;
            // Handlers on the market configurations are attached by walking the dictionary present
            // at the time, so after replacing it call InitConfigurationAreaChanged to wire the new
            // entries.
            set => SetProperty(ref _marketConfigurations, value);
        }

        private void NotifyScreenerFiltersAreaChanged()
        {
            if (!_shouldTrigger) return;

            ScreenerFiltersAreaChanged?.Invoke();
            // Uses ForceConfigurationAreaChanged, not ConfigurationAreaChanged, which is raised
            // only by changes to this object's own properties and pair collection.
            ForceConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);
        }

        private void NotifyScreenerNotificationsAreaChanged()
        {
            if (!_shouldTrigger) return;

            // Refreshed before the event so handlers read the current IsAnyNotificationEnabled
            // value.
            RefreshIsAnyNotificationEnabled();

            ScreenerNotificationsAreaChanged?.Invoke();
            ForceConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);
        }

        private void NotifyScreenerGlobalAreaChanged()
        {
            if (!_shouldTrigger) return;

            RefreshIsAnyNotificationEnabled();
            // A global change such as enabling a market can affect both flags, so both are
            // recomputed and both the filters and notifications events fire.
            RefreshIsAnyMarketEnabled();

            ScreenerFiltersAreaChanged?.Invoke();
            ScreenerNotificationsAreaChanged?.Invoke();

            ForceConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);
        }

        public event Action? ScreenerFiltersAreaChanged;
        public event Action? ScreenerNotificationsAreaChanged;

        public bool IsAnyNotificationEnabled => _isAnyNotificationEnabled;

        public bool IsAnyMarketEnabled => _isAnyMarketEnabled;

        private void NotifyQuantityThresholdsChanged()
        {
            // Unlike the other Notify methods this one ignores _shouldTrigger; it is silenced only
            // by detaching the handler from the market configurations.
            QuantityThresholdsChanged?.Invoke();
        }

        public event Action? QuantityThresholdsChanged;

        public SavableConfigurationType ConfigurationAreaType => _configurationAreaType;
        public event EventHandler<SavableConfigurationType>? ConfigurationAreaChanged;
        public event EventHandler<SavableConfigurationType>? ForceConfigurationAreaChanged;

        public void InitConfigurationAreaChanged()
        {
            // Removing before adding keeps repeated calls from subscribing the same handlers
            // twice; removing a handler that is not attached does nothing.
            RemoveEventsBeforeConfigurationAreaChanged();

            AddEventsForConfigurationAreaChanged();

            foreach (KeyValuePair<CommonExchangeType, Dictionary<MarketType, ScreenerMarketConfiguration>> kvp in MarketConfigurations)
            {
                foreach (KeyValuePair<MarketType, ScreenerMarketConfiguration> subKvp in kvp.Value)
                {
                    // Each market configuration also wires its own internal change events.
                    subKvp.Value.InitConfigurationAreaChanged();
                }
            }
        }

        private void RemoveEventsBeforeConfigurationAreaChanged()
        {
            // Set first so that any event arriving while handlers are being detached is ignored by
            // the Notify methods.
            _shouldTrigger = false;
            _filteredCurrencyPairs.CollectionChanged -= OnCollectionChanged;
            PropertyChanged -= OnPropertyChanged;

            // Unsubscribe from existing market configurations
            foreach (KeyValuePair<CommonExchangeType, Dictionary<MarketType, ScreenerMarketConfiguration>> kvp in MarketConfigurations)
            {
                foreach (KeyValuePair<MarketType, ScreenerMarketConfiguration> subKvp in kvp.Value)
                {
                    subKvp.Value.ScreenerGlobalAreaChanged -= NotifyScreenerGlobalAreaChanged;
                    subKvp.Value.ScreenerFiltersAreaChanged -= NotifyScreenerFiltersAreaChanged;
                    subKvp.Value.ScreenerNotificationsAreaChanged -= NotifyScreenerNotificationsAreaChanged;
                    subKvp.Value.QuantityThresholdsChanged -= OnQuantityThresholdsChanged;
                }
            }
        }

        private void AddEventsForConfigurationAreaChanged()
        {
            _shouldTrigger = true;
            _filteredCurrencyPairs.CollectionChanged += OnCollectionChanged;
            PropertyChanged += OnPropertyChanged;

            // Subscribe to existing market configurations
            foreach (KeyValuePair<CommonExchangeType, Dictionary<MarketType, ScreenerMarketConfiguration>> kvp in MarketConfigurations)
            {
                foreach (KeyValuePair<MarketType, ScreenerMarketConfiguration> subKvp in kvp.Value)
                {
                    subKvp.Value.ScreenerGlobalAreaChanged += NotifyScreenerGlobalAreaChanged;
                    subKvp.Value.ScreenerFiltersAreaChanged += NotifyScreenerFiltersAreaChanged;
                    subKvp.Value.ScreenerNotificationsAreaChanged += NotifyScreenerNotificationsAreaChanged;
                    subKvp.Value.QuantityThresholdsChanged += OnQuantityThresholdsChanged;
                }
            }
        }

        private void OnQuantityThresholdsChanged()
        {
            NotifyQuantityThresholdsChanged();
        }

        /// <summary>
        /// 활성화되어 있고 알림이 켜진 마켓(거래소×종)이 하나라도 있으면 true.
        /// </summary>
        private void RefreshIsAnyNotificationEnabled()
        {
            // True when at least one market is both enabled and has notifications on; an empty
            // dictionary gives false. Unlike the market flag, no property change is raised for
            // this one.
            _isAnyNotificationEnabled = _marketConfigurations.Values
                .SelectMany(dict => dict.Values)
                .Any(cfg => cfg.IsEnabled && cfg.IsNotificationsEnabled);
        }

        /// <summary>
        /// 전역 마켓 활성 여부: 모든 거래소×종의 <see cref="ScreenerMarketConfiguration.IsEnabled"/> OR.
        /// 값이 바뀌면 <see cref="IsAnyMarketEnabled"/> 속성 변경 이벤트를 발행한다.
        /// </summary>
        private void RefreshIsAnyMarketEnabled()
        {
            bool newValue = _marketConfigurations.Values
                .SelectMany(dict => dict.Values)
                .Any(cfg => cfg.IsEnabled);

            // Raises the change only when the value flips, e.g. true to false after the last
            // enabled market is turned off.
            if (_isAnyMarketEnabled == newValue) return;

            _isAnyMarketEnabled = newValue;
            // Once PropertyChanged is hooked, this also reaches OnPropertyChanged and raises
            // ConfigurationAreaChanged.
            OnPropertyChanged(nameof(IsAnyMarketEnabled));
        }

        private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            ConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);
        }

        private void OnPropertyChanged()
        {
            ConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);
        }

        private void OnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property change on this object, including IsAnyMarketEnabled, is reported as a
            // change of the screener generic area.
            OnPropertyChanged();
        }

        public void LoadCurrencyPairs(Func<IList<CurrencyPairKey>, IList<CurrencyPair>> fromSaved, HashSet<CommonExchangeType> availableExchanges)
        {
            // Nothing pending: the collection is left untouched and no Reset notification is
            // raised.
            if (_currencyPairsReadyForLoading.Count == 0) return;

            // All pending keys are passed to the resolver, including ones kept back from earlier
            // calls.
            IList<CurrencyPair> loaded = fromSaved(_currencyPairsReadyForLoading);
            // Keys of available exchanges count as handled and are dropped; keys of other
            // exchanges stay pending for a later call and for Save. Example: pending keys for
            // exchanges A and B with available {A} leave only the B keys.
            _currencyPairsReadyForLoading.RemoveAll(dto => availableExchanges.Contains(dto.ExchangeType));

            // Loaded pairs are added in one batch and announced as a single Reset change.
            FilteredCurrencyPairs.AddRange(loaded, NotifyCollectionChangedAction.Reset);
        }

        public void Load(ScreenerConfigurationDTO dto)
        {
            // Detached first so the property writes below do not raise configuration events;
            // InitConfigurationAreaChanged at the end reattaches them.
            RemoveEventsBeforeConfigurationAreaChanged();

            // A missing options block is replaced by empty options, so every setting is read from
            // an empty set.
            var screenerOptions = dto.ScreenerOptions ?? new ScreenerOptionsDTO();

            var optionsDict = ConfigurationOptionsMapper.OptionsToDictionary(screenerOptions.GlobalOptions ?? new List<OptionDTO>());
            // The current value is passed alongside the option type and the parsed options for
            // each setting.
            FontSize = ConfigurationOptionsMapper.GetTypedValue(FontSize, OptionType.ScreenerFontSize, optionsDict);
            SpeakOnDensityNearby = ConfigurationOptionsMapper.GetTypedValue(SpeakOnDensityNearby, OptionType.ScreenerSpeakOnDensityNearby, optionsDict);
            SpeakOnRuleAlerts = ConfigurationOptionsMapper.GetTypedValue(SpeakOnRuleAlerts, OptionType.ScreenerSpeakOnRuleAlerts, optionsDict);
            SpeakOnNewDensity = ConfigurationOptionsMapper.GetTypedValue(SpeakOnNewDensity, OptionType.ScreenerSpeakOnNewDensity, optionsDict);
            TtsVoiceName = ConfigurationOptionsMapper.GetTypedValue(TtsVoiceName, OptionType.ScreenerTtsVoiceName, optionsDict);

            // Load market configurations
            foreach (KeyValuePair<int, Dictionary<int, MarketConfigDTO>> exchangeKvp in screenerOptions.Exchanges)
            {
                // Unknown exchange numbers are skipped, as are exchanges with no existing entry;
                // Load only updates configurations that already exist and never adds new ones.
                if (Enum.IsDefined(typeof(CommonExchangeType), exchangeKvp.Key))
                {
                    CommonExchangeType exchangeType = (CommonExchangeType)exchangeKvp.Key;
                    Dictionary<int, MarketConfigDTO> marketDict = exchangeKvp.Value;

                    if (MarketConfigurations.ContainsKey(exchangeType))
                    {
                        foreach (KeyValuePair<int, MarketConfigDTO> marketKvp in marketDict)
                        {
                            // Market type numbers are checked the same way, and only existing
                            // exchange and market pairs load their saved settings.
                            if (Enum.IsDefined(typeof(MarketType), marketKvp.Key))
                            {
                                MarketType marketType = (MarketType)marketKvp.Key;
                                MarketConfigDTO config = marketKvp.Value;

                                if (MarketConfigurations[exchangeType].ContainsKey(marketType))
                                {
                                    MarketConfigurations[exchangeType][marketType].Load(config);
                                }
                            }
                        }
                    }
                }
            }

            // When no saved pairs are present, the pending list keeps whatever it already held.
            if (screenerOptions.FilteredPairs != null && screenerOptions.FilteredPairs.Count > 0)
            {
                // Symbols are lower-cased so saved keys compare with a consistent case.
                _currencyPairsReadyForLoading = screenerOptions.FilteredPairs.Select(dto => new CurrencyPairKey
                {
                    Symbol = dto.PairSymbol.ToLowerInvariant(),
                    ExchangeType = dto.ExchangeType,
                    MarketType = dto.MarketType
                }).ToList();
            }

            // Flags are recomputed after all market settings load, while handlers are still
            // detached.
            RefreshIsAnyNotificationEnabled();
            RefreshIsAnyMarketEnabled();
            // Reattaches every handler, sets _shouldTrigger to true and re-initialises each market
            // configuration.
            InitConfigurationAreaChanged();
        }

        public ScreenerConfigurationDTO Save()
        {
            // ToHashSet below merges resolved pairs with still-pending keys using CurrencyPairKey
            // equality, so a pair present in both lists is written once.
            var screenerOptions = new ScreenerOptionsDTO
            {
                GlobalOptions = new List<OptionDTO>
                {
                    ConfigurationOptionsMapper.CreateOption(FontSize, OptionType.ScreenerFontSize),
                    ConfigurationOptionsMapper.CreateOption(SpeakOnDensityNearby, OptionType.ScreenerSpeakOnDensityNearby),
                    ConfigurationOptionsMapper.CreateOption(SpeakOnRuleAlerts, OptionType.ScreenerSpeakOnRuleAlerts),
                    ConfigurationOptionsMapper.CreateOption(SpeakOnNewDensity, OptionType.ScreenerSpeakOnNewDensity),
                    ConfigurationOptionsMapper.CreateOption(TtsVoiceName, OptionType.ScreenerTtsVoiceName)
                },
                FilteredPairs = FilteredCurrencyPairs
                    .Select(p => new CurrencyPairKey
                    {
                        Symbol = p.Symbol,
                        ExchangeType = p.ExchangeType,
                        MarketType = p.MarketType
                    })
                    .Concat(_currencyPairsReadyForLoading)
                    .ToHashSet()
                    .Select(pKey => new PairDTO
                    {
                        PairSymbol = pKey.Symbol,
                        ExchangeType = pKey.ExchangeType,
                        MarketType = pKey.MarketType
                    })
                    .ToList(),
                Exchanges = new()
            };

            // Save market configurations
            foreach (KeyValuePair<CommonExchangeType, Dictionary<MarketType, ScreenerMarketConfiguration>> marketGroupKvp in MarketConfigurations)
            {
                CommonExchangeType exchangeType = marketGroupKvp.Key;
                Dictionary<MarketType, ScreenerMarketConfiguration> marketDict = marketGroupKvp.Value;

                // Exchange and market keys are stored as their integer enum values, which Load
                // checks with Enum.IsDefined before casting back.
                if (!screenerOptions.Exchanges.ContainsKey((int)exchangeType))
                {
                    screenerOptions.Exchanges[(int)exchangeType] = new Dictionary<int, MarketConfigDTO>();
                }

                foreach (KeyValuePair<MarketType, ScreenerMarketConfiguration> marketKvp in marketDict)
                {
                    MarketType marketType = marketKvp.Key;
                    ScreenerMarketConfiguration config = marketKvp.Value;
                    // Each market entry writes its own settings through its own Save.
                    screenerOptions.Exchanges[(int)exchangeType][(int)marketType] = config.Save();
                }
            }

            return new ScreenerConfigurationDTO
            {
                ScreenerOptions = screenerOptions
            };
        }

        public void Reset()
        {
            // Remove events before reset
            RemoveEventsBeforeConfigurationAreaChanged();

            // Create a new default instance to get default values
            var defaultConfig = new ScreenerGenericConfiguration();

            // Reset all options to default values
            FontSize = defaultConfig.FontSize;
            // Handlers are detached, so these writes raise no configuration events.
            SpeakOnDensityNearby = defaultConfig.SpeakOnDensityNearby;
            SpeakOnRuleAlerts = defaultConfig.SpeakOnRuleAlerts;
            SpeakOnNewDensity = defaultConfig.SpeakOnNewDensity;
            TtsVoiceName = defaultConfig.TtsVoiceName;
            // Pending keys are dropped as well, so pairs from unavailable exchanges are not
            // written by the next Save.
            _currencyPairsReadyForLoading.Clear();
            FilteredCurrencyPairs.Clear();

            // Reset market configurations
            foreach (KeyValuePair<CommonExchangeType, Dictionary<MarketType, ScreenerMarketConfiguration>> kvp in MarketConfigurations)
            {
                foreach (KeyValuePair<MarketType, ScreenerMarketConfiguration> subKvp in kvp.Value)
                {
                    // Entries are reset in place; the dictionary and its keys stay the same.
                    subKvp.Value.Reset();
                }
            }

            RefreshIsAnyNotificationEnabled();
            RefreshIsAnyMarketEnabled();
            // Add events back after reset
            AddEventsForConfigurationAreaChanged();
            // After handlers are attached again, one global notification reports the whole reset
            // instead of an event for every changed setting.
            NotifyScreenerGlobalAreaChanged();
        }

        public ScreenerMarketConfiguration? GetMarketConfiguration(CommonExchangeType exchangeType, MarketType marketType)
        {
            // Returns null when the exchange has no entry or has no configuration for the
            // requested market type.
            if (!MarketConfigurations.ContainsKey(exchangeType))
                return null;

            if (!MarketConfigurations[exchangeType].ContainsKey(marketType))
                return null;

            return MarketConfigurations[exchangeType][marketType];
        }

        private void InitializeDefaultMarketConfigurationFor(CommonExchangeType exchangeType, MarketType marketType)
        {
            var newConfig = new ScreenerMarketConfiguration()
            {
                ExchangeType = exchangeType,
                MarketType = marketType
            };

            // The inner dictionary is created on first use for an exchange; an existing entry for
            // the same market type is replaced.
            if (!MarketConfigurations.ContainsKey(exchangeType))
            {
                MarketConfigurations[exchangeType] = new Dictionary<MarketType, ScreenerMarketConfiguration>();
            }

            MarketConfigurations[exchangeType][marketType] = newConfig;
        }

        private void OnFontSizeChanged()
        {
            // Raised through the callback passed to SetProperty in the FontSize setter.
            FontSizeChanged?.Invoke();
        }
    }
}
