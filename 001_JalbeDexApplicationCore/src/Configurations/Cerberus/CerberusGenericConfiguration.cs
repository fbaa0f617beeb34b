/*
 * Holds the Cerberus general settings: two signal toggles, two percentage thresholds and an
 * external-integrations toggle, all stored through SetProperty. Load and Save convert between
 * these properties and a CerberusGenericConfigurationDTO option list keyed by OptionType, and
 * Reset copies values from a fresh instance. Once the forwarding handler is attached, any property
 * change becomes a ConfigurationAreaChanged event carrying
 * SavableConfigurationType.CerberusGeneric. Load and Reset detach that handler while they assign
 * and reattach it afterwards.
 */
using System.ComponentModel;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Configurations.Cerberus
{
    public class CerberusGenericConfiguration : NotifyPropertyChangedBase, ICerberusConfigurationSavable
    {
        /// <summary>
        /// Determines whether the Density: Volume Change signal is enabled.
        /// </summary>
        public bool EnableDensityVolumeChangeSignal
        {
            get => field;
            // The initializer value true is the default that Reset later copies from a new
            // instance.
            set => SetProperty(ref field, value);
        } = true;

        /// <summary>
        /// Determines whether the Density: Distance signal is enabled.
        /// </summary>
        public bool EnableDistanceSignal
        {
            get => field;
            set => SetProperty(ref field, value);
        } = true;

        /// <summary>
        /// Percentage threshold for Density: Volume Change signals.
        /// </summary>
        public decimal DensityVolumeChangeSignalPercent
        {
            get => field;
            // Every incoming value, including those from Load and Reset, passes through
            // ValidateUnlimitedPercent before SetProperty stores it.
            set => SetProperty(ref field, value.ValidateUnlimitedPercent());
        } = 80;

        /// <summary>
        /// Percentage threshold for Density: Distance signals.
        /// </summary>
        public decimal DensityDistanceSignalPercent
        {
            get => field;
            set => SetProperty(ref field, value.ValidateUnlimitedPercent());
        } = 0.1m;

        /// <summary>
        /// Determines whether external integrations are enabled.
        /// </summary>
        public bool EnableExternalIntegrations
        {
            get => field;
            // Only this setter also hands ChangedExternalIntegrationsState to SetProperty; the
            // event's delegate is read at each set, so subscribers added later are included on
            // later sets.
            set => SetProperty(ref field, value, ChangedExternalIntegrationsState);
        } = false;
        public event Action? ChangedExternalIntegrationsState;
        public SavableConfigurationType ConfigurationAreaType => SavableConfigurationType.CerberusGeneric;

        public event EventHandler<SavableConfigurationType>? ConfigurationAreaChanged;
        /// <summary>
        /// Removing before adding leaves one subscription even after repeated calls, since removing
        /// an absent handler has no effect.
        /// </summary>
        public void InitConfigurationAreaChanged()
        {
            PropertyChanged -= ConfigurationAreaChangedHandler!;
            PropertyChanged += ConfigurationAreaChangedHandler!;
        }
        /// <summary>
        /// The property name is ignored, so any PropertyChanged becomes one
        /// ConfigurationAreaChanged for this area.
        /// </summary>
        private void ConfigurationAreaChangedHandler(object? sender, PropertyChangedEventArgs e) => ConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);

        public void Load(CerberusGenericConfigurationDTO dto)
        {
            // Detaching first keeps the five assignments below from each raising
            // ConfigurationAreaChanged.
            PropertyChanged -= ConfigurationAreaChangedHandler!;

            // A null dto or null option list leaves every value unchanged, but the handler is
            // still reattached below.
            if (dto?.CerberusOptions != null)
            {
                var dict = ConfigurationOptionsMapper.OptionsToDictionary(dto.CerberusOptions);

                // The current value is the fallback argument given to GetTypedValue for each
                // OptionType lookup.
                EnableDensityVolumeChangeSignal = ConfigurationOptionsMapper.GetTypedValue(EnableDensityVolumeChangeSignal, OptionType.CerberusEnableDensityVolumeChangeSignal, dict);
                EnableDistanceSignal = ConfigurationOptionsMapper.GetTypedValue(EnableDistanceSignal, OptionType.CerberusEnableDistanceSignal, dict);
                DensityVolumeChangeSignalPercent = ConfigurationOptionsMapper.GetTypedValue(DensityVolumeChangeSignalPercent, OptionType.CerberusDensityVolumeChangeSignalPercent, dict);
                DensityDistanceSignalPercent = ConfigurationOptionsMapper.GetTypedValue(DensityDistanceSignalPercent, OptionType.CerberusDensityDistanceSignalPercent, dict);
                EnableExternalIntegrations = ConfigurationOptionsMapper.GetTypedValue(EnableExternalIntegrations, OptionType.CerberusEnableExternalIntegrations, dict);
            }

            // This attaches the handler even if InitConfigurationAreaChanged was never called.
            PropertyChanged += ConfigurationAreaChangedHandler!;
        }

        /// <summary>
        /// Writes five options, each tagged with the same OptionType that Load looks up.
        /// </summary>
        public CerberusGenericConfigurationDTO Save()
        {
            return new CerberusGenericConfigurationDTO
            {
                CerberusOptions =
                [
                    ConfigurationOptionsMapper.CreateOption(EnableDensityVolumeChangeSignal, OptionType.CerberusEnableDensityVolumeChangeSignal),
                        ConfigurationOptionsMapper.CreateOption(EnableDistanceSignal, OptionType.CerberusEnableDistanceSignal),

                        ConfigurationOptionsMapper.CreateOption(DensityVolumeChangeSignalPercent, OptionType.CerberusDensityVolumeChangeSignalPercent),
                        ConfigurationOptionsMapper.CreateOption(DensityDistanceSignalPercent, OptionType.CerberusDensityDistanceSignalPercent),

                        ConfigurationOptionsMapper.CreateOption(EnableExternalIntegrations, OptionType.CerberusEnableExternalIntegrations),
                ]
            };
        }

        public void Reset()
        {
            PropertyChanged -= ConfigurationAreaChangedHandler!;

            // A new instance carries the property initializer values, so defaults are defined in
            // one place; its own handler is never attached.
            var defaults = new CerberusGenericConfiguration();

            EnableDensityVolumeChangeSignal = defaults.EnableDensityVolumeChangeSignal;
            EnableDistanceSignal = defaults.EnableDistanceSignal;
            DensityVolumeChangeSignalPercent = defaults.DensityVolumeChangeSignalPercent;
            DensityDistanceSignalPercent = defaults.DensityDistanceSignalPercent;
            EnableExternalIntegrations = defaults.EnableExternalIntegrations;

            PropertyChanged += ConfigurationAreaChangedHandler!;
        }
    }
}
