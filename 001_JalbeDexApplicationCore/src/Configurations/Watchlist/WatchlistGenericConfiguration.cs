/*
 * Holds the watchlist's general settings and moves them to and from a WatchlistConfigurationDTO
 * through Load and Save. It keeps nine screener filter thresholds plus font size, the ticker-copy
 * flag and the timer interval. Outside code changes thresholds only through UpdateFilters, Load
 * and Reset, and their setters run each value through a ScreenerMetricsUtils validator, while the
 * three options have public setters. Once InitConfigurationAreaChanged, Load or Reset has
 * subscribed the class to its own PropertyChanged, each raised property change is forwarded as
 * ConfigurationAreaChanged. Filter updates and Reset also raise WatchlistFiltersAreaChanged and
 * then ForceConfigurationAreaChanged, while Load and Reset detach the forwarding during their bulk
 * writes.
 */
using Primitives = global::JalbeDex.ApplicationCore.Primitives;
using ConfigurationEnums = global::JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using Mappings = global::JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Screener;
using JalbeDex.ApplicationCore.Utilities;
using System;

namespace JalbeDex.ApplicationCore.Configurations.Watchlist
{
    /// <summary>
    /// Raises PropertyChanged through the NotifyPropertyChangedBase base and reports itself to
    /// savers under the WatchlistGeneric area type.
    /// </summary>
    public class WatchlistGenericConfiguration : JalbeDex.ApplicationCore.Utilities.NotifyPropertyChangedBase,
        JalbeDex.ApplicationCore.Primitives.Interfaces.Save.IWatchlistConfigurationSavable,
        JalbeDex.ApplicationCore.Primitives.Interfaces.Save.IConfigurationSavableBase,
        JalbeDex.ApplicationCore.Primitives.Interfaces.Save.IForceConfigurationSavable,
        IScreenerMetricsConfigurable
    {
        /// <summary>
        /// Each threshold below starts at the matching ScreenerMetricsUtils default. Its private
        /// setter passes the incoming value through a ScreenerMetricsUtils validator before
        /// SetProperty stores it.
        /// </summary>
        public decimal NatrThreshold
        {
            get;
            private set => SetProperty(ref field, ScreenerMetricsUtils.ValidatePositivePercent(value, 1));
        } = ScreenerMetricsUtils.DefaultNatrThreshold;

        public decimal BtcCorrelationThreshold
        {
            get;
            // Uses its own correlation validator rather than the positive-percent one shared by
            // the other eight thresholds.
            private set => SetProperty(ref field, ScreenerMetricsUtils.ValidateBtcCorrelation(value));
        } = ScreenerMetricsUtils.DefaultBtcCorrelationThreshold;

        public decimal RelativeVolumeThreshold
        {
            get;
            private set => SetProperty(ref field, ScreenerMetricsUtils.ValidatePositivePercent(value, 1));
        } = ScreenerMetricsUtils.DefaultRelativeVolumeThreshold;

        public decimal MinChangePercent1h
        {
            get;
            private set => SetProperty(ref field, ScreenerMetricsUtils.ValidatePositivePercent(value, 1));
        } = ScreenerMetricsUtils.DefaultMinChangePercent1h;

        public decimal MinChangePercent4h
        {
            get;
            private set => SetProperty(ref field, ScreenerMetricsUtils.ValidatePositivePercent(value, 1));
        } = ScreenerMetricsUtils.DefaultMinChangePercent4h;

        public decimal MinChangePercent24h
        {
            get;
            private set => SetProperty(ref field, ScreenerMetricsUtils.ValidatePositivePercent(value, 1));
        } = ScreenerMetricsUtils.DefaultMinChangePercent24h;

        public decimal VolatilityThreshold
        {
            get;
            private set => SetProperty(ref field, ScreenerMetricsUtils.ValidatePositivePercent(value, 1));
        } = ScreenerMetricsUtils.DefaultVolatilityThreshold;

        public decimal VolatilityExpandThreshold
        {
            get;
            private set => SetProperty(ref field, ScreenerMetricsUtils.ValidatePositivePercent(value, 1));
        } = ScreenerMetricsUtils.DefaultVolatilityExpandThreshold;

        public decimal ImpulsePercentThreshold
        {
            get;
            private set => SetProperty(ref field, ScreenerMetricsUtils.ValidatePositivePercent(value, 1));
        } = ScreenerMetricsUtils.DefaultImpulsePercentThreshold;

        /// <summary>
        /// Raises the filter event first and the force event second, and each does nothing when no
        /// handler is attached; UpdateFilters and Reset are its callers.
        /// </summary>
        private void InvokeWatchlistFiltersAreaChangedEvent()
        {
            _watchlistFiltersAreaChanged?.Invoke();
            _forceConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);
        }

        private Action _watchlistFiltersAreaChanged;
        public event Action WatchlistFiltersAreaChanged
        {
            add => _watchlistFiltersAreaChanged += value;
            remove => _watchlistFiltersAreaChanged -= value;
        }

        /// <summary>
        /// Compares the raw incoming value with the stored one, before the setter's validation, and
        /// on a match skips the write and returns false. next is never null here because every
        /// caller substitutes a default with ??, which is what lets the null-forgiving Value read
        /// hold.
        /// </summary>
        private bool ApplyIfDifferent(decimal current, decimal? next, Action<decimal> apply)
        {
            if (current == next) return false;
            apply(next!.Value);
            return true;
        }

        public void UpdateFilters(decimal? natrThreshold, decimal? btcCorrelationThreshold, decimal? relativeVolumeThreshold, decimal? minChangePercent1h, decimal? minChangePercent4h, decimal? minChangePercent24h, decimal? volatilityThreshold, decimal? volatilityExpandThreshold, decimal? impulsePercentThreshold)
        {
            // Uses the non-short-circuit | so every ApplyIfDifferent call runs; with || evaluation
            // would stop at the first changed filter and later filters would never be written. A
            // null argument resets that filter to its default rather than keeping it, so passing
            // null for natrThreshold while it differs from DefaultNatrThreshold rewrites it to the
            // default.
            var changed = 
                ApplyIfDifferent(NatrThreshold, natrThreshold ?? ScreenerMetricsUtils.DefaultNatrThreshold,
                    next => NatrThreshold = next)
                |
                ApplyIfDifferent(BtcCorrelationThreshold, btcCorrelationThreshold ?? ScreenerMetricsUtils.DefaultBtcCorrelationThreshold,
                    next => BtcCorrelationThreshold = next)
                |
                ApplyIfDifferent(RelativeVolumeThreshold, relativeVolumeThreshold ?? ScreenerMetricsUtils.DefaultRelativeVolumeThreshold,
                    next => RelativeVolumeThreshold = next)
                |
                ApplyIfDifferent(MinChangePercent1h, minChangePercent1h ?? ScreenerMetricsUtils.DefaultMinChangePercent1h,
                    next => MinChangePercent1h = next)
                |
                ApplyIfDifferent(MinChangePercent4h, minChangePercent4h ?? ScreenerMetricsUtils.DefaultMinChangePercent4h,
                    next => MinChangePercent4h = next)
                |
                ApplyIfDifferent(MinChangePercent24h, minChangePercent24h ?? ScreenerMetricsUtils.DefaultMinChangePercent24h,
                    next => MinChangePercent24h = next)
                |
                ApplyIfDifferent(VolatilityThreshold, volatilityThreshold ?? ScreenerMetricsUtils.DefaultVolatilityThreshold,
                    next => VolatilityThreshold = next)
                |
                ApplyIfDifferent(VolatilityExpandThreshold, volatilityExpandThreshold ?? ScreenerMetricsUtils.DefaultVolatilityExpandThreshold,
                    next => VolatilityExpandThreshold = next)
                |
                ApplyIfDifferent(ImpulsePercentThreshold, impulsePercentThreshold ?? ScreenerMetricsUtils.DefaultImpulsePercentThreshold,
                    next => ImpulsePercentThreshold = next);

            // Fires the area events once per call however many filters changed: changing only the
            // 4h and 24h values still gives one WatchlistFiltersAreaChanged and one
            // ForceConfigurationAreaChanged, and with no change neither fires.
            if (changed)
            {
                InvokeWatchlistFiltersAreaChangedEvent();
            }
        }

        public int FontSize
        {
            get;
            // Values below 8 are raised to 8, so 6 is stored as 8 and 14 as 14;
            // InvokeFontSizeChangedEvent is handed to SetProperty as its callback.
            set => SetProperty(ref field, value >= 8 ? value : 8, InvokeFontSizeChangedEvent);
        } = 12;

        private Action _fontSizeChanged;
        public event Action FontSizeChanged
        {
            add => _fontSizeChanged += value;
            remove => _fontSizeChanged -= value;
        }

        private void InvokeFontSizeChangedEvent()
        {
            _fontSizeChanged?.Invoke();
        }

        /// <summary>
        /// Stored as given with no range check, unlike FontSize.
        /// </summary>
        public bool CopyTickerOnClick { get; set => SetProperty(ref field, value); } = true;

        /// <summary>
        /// Delay before a watchlist's prices follow its shown pairs after a change.
        /// </summary>
        public int TimerIntervalSeconds { get; set => SetProperty(ref field, value); } = 5;

        /// <summary>
        /// Fixed area tag sent as the argument of both area events so shared handlers can tell
        /// which configuration raised them.
        /// </summary>
        public ConfigurationEnums.SavableConfigurationType ConfigurationAreaType { get; } = ConfigurationEnums.SavableConfigurationType.WatchlistGeneric;
        private EventHandler<ConfigurationEnums.SavableConfigurationType> _configurationAreaChanged;
        public event EventHandler<ConfigurationEnums.SavableConfigurationType> ConfigurationAreaChanged
        {
            add => _configurationAreaChanged += value;
            remove => _configurationAreaChanged -= value;
        }

        private EventHandler<ConfigurationEnums.SavableConfigurationType> _forceConfigurationAreaChanged;
        /// <summary>
        /// Unlike ConfigurationAreaChanged, this is raised not from property changes but only after
        /// UpdateFilters changes a filter and after Reset.
        /// </summary>
        public event EventHandler<ConfigurationEnums.SavableConfigurationType> ForceConfigurationAreaChanged
        {
            add => _forceConfigurationAreaChanged += value;
            remove => _forceConfigurationAreaChanged -= value;
        }

        /// <summary>
        /// Removing before adding keeps exactly one subscription even if called repeatedly, since
        /// removing a handler that is not attached does nothing. Until this, Load or Reset has run,
        /// property changes raise no ConfigurationAreaChanged.
        /// </summary>
        public void InitConfigurationAreaChanged()
        {
            UnlinkPropertyChange();
            LinkPropertyChange();
        }

        private void UnlinkPropertyChange()
        {
            PropertyChanged -= OnPropertyChanged;
        }

        private void LinkPropertyChange()
        {
            PropertyChanged += OnPropertyChanged;
        }

        private void InvokeConfigurationAreaChangedEvent()
        {
            _configurationAreaChanged?.Invoke(this, ConfigurationAreaType);
        }

        /// <summary>
        /// Forwards every property change, whatever property it names, as one
        /// ConfigurationAreaChanged raise.
        /// </summary>
        private void OnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            InvokeConfigurationAreaChangedEvent();
        }

        #region Manipulation
        /// <summary>
        /// Detaches forwarding during the writes so loading raises no ConfigurationAreaChanged, and
        /// reattaches it at the end; it raises no filter or force event either.
        /// </summary>
        public void Load(Primitives::DataTransferObjects.WatchlistConfigurationDTO dto)
        {
            var options = Mappings::ConfigurationOptionsMapper.OptionsToDictionary(dto.WatchlistOptions);

            UnlinkPropertyChange();
            {
                // A missing generic section or a null field keeps the current value, and values
                // that are set still pass the validators in the private setters.
                NatrThreshold = dto.GenericWatchlistConfigurationDTO?.SpreadsheetNatrThreshold ?? NatrThreshold;
                BtcCorrelationThreshold = dto.GenericWatchlistConfigurationDTO?.SpreadsheetBtcCorrThreshold ?? BtcCorrelationThreshold;
                RelativeVolumeThreshold = dto.GenericWatchlistConfigurationDTO?.SpreadsheetRelativeVolumeThreshold ?? RelativeVolumeThreshold;
                MinChangePercent1h = dto.GenericWatchlistConfigurationDTO?.SpreadsheetChangePercent1hThreshold ?? MinChangePercent1h;
                MinChangePercent4h = dto.GenericWatchlistConfigurationDTO?.SpreadsheetChangePercent4hThreshold ?? MinChangePercent4h;
                MinChangePercent24h = dto.GenericWatchlistConfigurationDTO?.SpreadsheetChangePercent24hThreshold ?? MinChangePercent24h;
                VolatilityThreshold = dto.GenericWatchlistConfigurationDTO?.SpreadsheetVolatilityThreshold ?? VolatilityThreshold;
                VolatilityExpandThreshold = dto.GenericWatchlistConfigurationDTO?.SpreadsheetVolatilityExpandThreshold ?? VolatilityExpandThreshold;
                ImpulsePercentThreshold = dto.GenericWatchlistConfigurationDTO?.SpreadsheetImpulsePercentThreshold ?? ImpulsePercentThreshold;

                // Options are looked up in the dictionary built from the DTO's option list, keyed
                // by OptionType with the current value passed alongside; FontSize still goes
                // through its floor of 8.
                FontSize = Mappings::ConfigurationOptionsMapper.GetTypedValue(FontSize, ConfigurationEnums.OptionType.WatchlistFontSize, options);
                CopyTickerOnClick = Mappings::ConfigurationOptionsMapper.GetTypedValue(CopyTickerOnClick, ConfigurationEnums.OptionType.WatchlistCopyTickerOnClick, options);
                TimerIntervalSeconds = Mappings::ConfigurationOptionsMapper.GetTypedValue(TimerIntervalSeconds, ConfigurationEnums.OptionType.WatchlistTimerIntervalSeconds, options);
            }
            LinkPropertyChange();
        }

        /// <summary>
        /// Writes thresholds under the same Spreadsheet-prefixed fields Load reads and the three
        /// options under the same OptionType keys, so Save followed by Load round-trips these
        /// values.
        /// </summary>
        public Primitives::DataTransferObjects.WatchlistConfigurationDTO Save()
        {
            var dto = new Primitives::DataTransferObjects.WatchlistConfigurationDTO()
            {
                GenericWatchlistConfigurationDTO = new()
                {
                    SpreadsheetNatrThreshold = NatrThreshold,
                    SpreadsheetBtcCorrThreshold = BtcCorrelationThreshold,
                    SpreadsheetRelativeVolumeThreshold = RelativeVolumeThreshold,
                    SpreadsheetChangePercent1hThreshold = MinChangePercent1h,
                    SpreadsheetChangePercent4hThreshold = MinChangePercent4h,
                    SpreadsheetChangePercent24hThreshold = MinChangePercent24h,
                    SpreadsheetVolatilityThreshold = VolatilityThreshold,
                    SpreadsheetVolatilityExpandThreshold = VolatilityExpandThreshold,
                    SpreadsheetImpulsePercentThreshold = ImpulsePercentThreshold,
                }
            };

            dto.WatchlistOptions =
            [
                Mappings::ConfigurationOptionsMapper.CreateOption(FontSize, ConfigurationEnums.OptionType.WatchlistFontSize),
                Mappings::ConfigurationOptionsMapper.CreateOption(CopyTickerOnClick, ConfigurationEnums.OptionType.WatchlistCopyTickerOnClick),
                Mappings::ConfigurationOptionsMapper.CreateOption(TimerIntervalSeconds, ConfigurationEnums.OptionType.WatchlistTimerIntervalSeconds),
            ];

            return dto;
        }

        public void Reset()
        {
            UnlinkPropertyChange();
            {
                // Reads defaults from a fresh instance, so the property initializers stay the one
                // place defaults are defined.
                var w = new WatchlistGenericConfiguration();

                NatrThreshold = w.NatrThreshold;
                BtcCorrelationThreshold = w.BtcCorrelationThreshold;
                RelativeVolumeThreshold = w.RelativeVolumeThreshold;
                MinChangePercent1h = w.MinChangePercent1h;
                MinChangePercent4h = w.MinChangePercent4h;
                MinChangePercent24h = w.MinChangePercent24h;
                VolatilityThreshold = w.VolatilityThreshold;
                VolatilityExpandThreshold = w.VolatilityExpandThreshold;
                ImpulsePercentThreshold = w.ImpulsePercentThreshold;
                FontSize = w.FontSize;
                CopyTickerOnClick = w.CopyTickerOnClick;
                TimerIntervalSeconds = w.TimerIntervalSeconds;
            }
            LinkPropertyChange();
            // Raised unconditionally after relinking, even when every value was already at its
            // default; the writes above raise no ConfigurationAreaChanged because forwarding was
            // detached.
            InvokeWatchlistFiltersAreaChangedEvent();
        }
        #endregion
    }
}
