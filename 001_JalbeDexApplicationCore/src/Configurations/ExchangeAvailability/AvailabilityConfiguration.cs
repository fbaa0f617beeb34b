/*
 * Keeps a list of exchange availability models and reports any change to that list as a
 * ConfigurationAreaChanged event for the Availability area. Load swaps in a list from a DTO, and
 * Save copies the items out.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeAvailability;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Configurations.ExchangeAvailability;

public class AvailabilityConfiguration
{
    public EnhancedObservableCollection<ExchangeAvailabilityModel> AvailabilityModels { get; set; } = [];

    #region IAvailabilityConfigurationSavable
    private readonly SavableConfigurationType _configurationAreaType = SavableConfigurationType.Availability;

    public SavableConfigurationType ConfigurationAreaType => _configurationAreaType;

    public event EventHandler<SavableConfigurationType>? ConfigurationAreaChanged;

    public void InitConfigurationAreaChanged()
    {
        // Removing before adding keeps one subscription on repeated calls. Only changes to the
        // list itself are reported, not edits inside an item.
        AvailabilityModels.CollectionChanged -= Model_PropertyChanged;
        AvailabilityModels.CollectionChanged += Model_PropertyChanged;
    }

    private void Model_PropertyChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // To show that this section have changes in settings
        ConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);
    }

    public void Load(AvailabilityConfigurationDTO? configuration)
    {
        // The handler comes off the old list before it may be replaced. A null DTO or null model
        // list keeps the current list and just resubscribes.
        AvailabilityModels.CollectionChanged -= Model_PropertyChanged;

        if (configuration?.ExchangeAvailabilityModels != null)
        {
            AvailabilityModels = new EnhancedObservableCollection<ExchangeAvailabilityModel>(configuration.ExchangeAvailabilityModels);
        }

        AvailabilityModels.CollectionChanged += Model_PropertyChanged;
    }

    public AvailabilityConfigurationDTO Save()
    {
        // The spread gives the DTO its own list object.
        return new AvailabilityConfigurationDTO
        {
            ExchangeAvailabilityModels = [.. AvailabilityModels]
        };
    }
    #endregion
}
