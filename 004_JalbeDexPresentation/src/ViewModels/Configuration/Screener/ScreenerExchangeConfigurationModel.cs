/*
 * Wraps one exchange's spot and futures screener settings for the UI, with at most one of the two
 * open at a time through SelectedMarketConfiguration. The percent, mode and expanded properties
 * all read and write through whichever market configuration is selected. When none is selected
 * they return 0, null or false, and their setters do nothing. Every change of the selection
 * announces all of those derived properties again, then calls the parent's
 * SyncExchangeConfigurationModel, which closes the other exchanges and records this one as the
 * selected exchange. The mode lists are read from the parent rather than held here.
 */
using CommunityToolkit.Mvvm.Input;
using JalbeDex.ApplicationCore.Configurations.Screener;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace JalbeDex.Presentation.ViewModels.Configuration.Screener
{
    public class ScreenerExchangeConfigurationModel : NotifyPropertyChangedBase, IDisposable
    {
        /// <summary>
        /// Null means both panels are closed. The commands and flags in this class only ever set it
        /// to null, SpotConfiguration or FuturesConfiguration, and the expanded flags compare it to
        /// these by reference.
        /// </summary>
        public ScreenerMarketConfiguration? SelectedMarketConfiguration
        {
            get;
            set => SetProperty(ref field, value, OnSelectedMarketConfigurationChanged);
        }
        /// <summary>
        /// Supplies the shared mode lists and receives the notice of each selection change.
        /// </summary>
        private ScreenerGenericConfigurationViewModel _parent;

        /// <summary>
        /// Shows a stored fraction as a whole percent. For example, 0.025 becomes 2.5, and
        /// Math.Round's default to-even rounding gives 2, while 0.035 gives 4. The setter divides
        /// back without rounding, so entering 3 stores 0.03.
        /// </summary>
        public decimal MaxDistanceFromSpreadPercent
        {
            get => SelectedMarketConfiguration != null
                ? Math.Round(SelectedMarketConfiguration.MaxDistanceFromSpread * 100m, 0)
                : 0m;
            set
            {
                if (SelectedMarketConfiguration != null)
                    SelectedMarketConfiguration.MaxDistanceFromSpread = value / 100m;
            }
        }

        /// <summary>
        /// Uses the same percent conversion as MaxDistanceFromSpreadPercent. With nothing selected,
        /// the getter reports 0 and the setter drops the value.
        /// </summary>
        public decimal MaxDensityMergeDistancePercent
        {
            get => SelectedMarketConfiguration != null
                ? Math.Round(SelectedMarketConfiguration.MaxDensityMergeDistance * 100m, 0)
                : 0m;
            set
            {
                if (SelectedMarketConfiguration != null)
                    SelectedMarketConfiguration.MaxDensityMergeDistance = value / 100m;
            }
        }

        public decimal VolatilityExpandThresholdPercent
        {
            get => SelectedMarketConfiguration != null
                ? Math.Round(SelectedMarketConfiguration.VolatilityExpandThreshold * 100m, 0)
                : 0m;
            set
            {
                if (SelectedMarketConfiguration != null)
                    SelectedMarketConfiguration.VolatilityExpandThreshold = value / 100m;
            }
        }

        public decimal VolumeExpandThresholdPercent
        {
            get => SelectedMarketConfiguration != null
                ? Math.Round(SelectedMarketConfiguration.VolumeExpandThreshold * 100m, 0)
                : 0m;
            set
            {
                if (SelectedMarketConfiguration != null)
                    SelectedMarketConfiguration.VolumeExpandThreshold = value / 100m;
            }
        }
        /// <summary>
        /// True whenever either the spot or the futures panel is open.
        /// </summary>
        public bool IsSettingsExpanded => SelectedMarketConfiguration != null;

        public bool IsSpotSettingsExpanded
        {
            get => ReferenceEquals(SelectedMarketConfiguration, SpotConfiguration);
            // Setting false clears the selection only when spot is the open market, so unchecking
            // spot while futures is open leaves futures open.
            set
            {
                if (value)
                    SelectedMarketConfiguration = SpotConfiguration;
                else if (ReferenceEquals(SelectedMarketConfiguration, SpotConfiguration))
                    SelectedMarketConfiguration = null;
            }
        }

        public bool IsFuturesSettingsExpanded
        {
            get => ReferenceEquals(SelectedMarketConfiguration, FuturesConfiguration);
            // Mirrors IsSpotSettingsExpanded for the futures configuration.
            set
            {
                if (value)
                    SelectedMarketConfiguration = FuturesConfiguration;
                else if (ReferenceEquals(SelectedMarketConfiguration, FuturesConfiguration))
                    SelectedMarketConfiguration = null;
            }
        }
        public CommonExchangeType ExchangeType { get; init; }
        public string Name => ExchangeType.ToString();
        public ScreenerMarketConfiguration SpotConfiguration { get; }
        public ScreenerMarketConfiguration FuturesConfiguration { get; }
        public List<VolumeCalculationMode> VolumeCalculationModes => _parent.VolumeCalculationModes;
        public List<UseHardcodedVolumeMode> UseHardcodedVolumeModes => _parent.UseHardcodedVolumeModes;
        public ICommand OpenSpotSettingsCommand { get; }
        public ICommand OpenFuturesSettingsCommand { get; }

        /// <summary>
        /// Finds the mode whose IsMedian matches the stored flag. The parent's list has two
        /// entries, one false and one true, so a match is always found there, and the first entry
        /// serves only as a fallback for other lists.
        /// </summary>
        public VolumeCalculationMode? SelectedVolumeCalculationMode
        {
            get
            {
                if (SelectedMarketConfiguration == null)
                    return null;
                return VolumeCalculationModes.FirstOrDefault(x => x.IsMedian == SelectedMarketConfiguration.IsVolumeMedian)
                    ?? VolumeCalculationModes[0];
            }
            set
            {
                // A null value is ignored, so the stored flag is kept.
                if (SelectedMarketConfiguration == null || value == null)
                    return;
                SelectedMarketConfiguration.IsVolumeMedian = value.IsMedian;
                // Raised by hand because the value lives on the market configuration, not in a
                // backing field here.
                OnPropertyChanged(nameof(SelectedVolumeCalculationMode));
            }
        }

        public UseHardcodedVolumeMode? SelectedUseHardcodedVolumeMode
        {
            get
            {
                if (SelectedMarketConfiguration == null)
                    return null;
                // Same lookup as SelectedVolumeCalculationMode, matched on UseHardcodedVolume.
                return UseHardcodedVolumeModes.FirstOrDefault(x => x.UseHardcodedVolume == SelectedMarketConfiguration.UseHardcodedVolume)
                    ?? UseHardcodedVolumeModes[0];
            }
            set
            {
                if (SelectedMarketConfiguration == null || value == null)
                    return;
                SelectedMarketConfiguration.UseHardcodedVolume = value.UseHardcodedVolume;
                OnPropertyChanged(nameof(SelectedUseHardcodedVolumeMode));
            }
        }

        public ScreenerExchangeConfigurationModel(
            CommonExchangeType exchangeType,
            ScreenerGenericConfigurationViewModel parent,
            ScreenerMarketConfiguration spot,
            ScreenerMarketConfiguration futures)
        {
            _parent = parent;
            ExchangeType = exchangeType;
            SpotConfiguration = spot;
            FuturesConfiguration = futures;
            // Each command toggles. Invoking it on the market that is already open closes it;
            // otherwise it switches the selection to that market.
            OpenSpotSettingsCommand = new RelayCommand(() =>
                SelectedMarketConfiguration = ReferenceEquals(SelectedMarketConfiguration, SpotConfiguration) ? null : SpotConfiguration);
            OpenFuturesSettingsCommand = new RelayCommand(() =>
                SelectedMarketConfiguration = ReferenceEquals(SelectedMarketConfiguration, FuturesConfiguration) ? null : FuturesConfiguration);
        }
        public void Dispose()
        {
        }
        /// <summary>
        /// Every property above reads through the selection, so each is announced again once the
        /// selection changes.
        /// </summary>
        private void OnSelectedMarketConfigurationChanged()
        {
            OnPropertyChanged(nameof(IsSettingsExpanded));
            OnPropertyChanged(nameof(IsSpotSettingsExpanded));
            OnPropertyChanged(nameof(IsFuturesSettingsExpanded));
            OnPropertyChanged(nameof(SelectedVolumeCalculationMode));
            OnPropertyChanged(nameof(SelectedUseHardcodedVolumeMode));
            OnPropertyChanged(nameof(MaxDistanceFromSpreadPercent));
            OnPropertyChanged(nameof(MaxDensityMergeDistancePercent));
            OnPropertyChanged(nameof(VolatilityExpandThresholdPercent));
            OnPropertyChanged(nameof(VolumeExpandThresholdPercent));
            // Called last, so the parent sees the new selection. The parent clears the other
            // exchanges, which calls back into their own handlers, but the parent's reentry flag
            // stops those calls.
            _parent.SyncExchangeConfigurationModel(this);
        }
    }
}
