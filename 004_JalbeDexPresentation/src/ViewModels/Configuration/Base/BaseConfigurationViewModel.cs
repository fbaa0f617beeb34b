/*
 * Base class for a configuration screen that lists areas and shows one view model for the selected
 * area. Setting SelectedConfigurationAreaModel passes the new area to the overridable
 * ChangeActiveViewModel as the SetProperty callback. Derived screens use that override to set
 * ActiveViewModel; the base version does nothing. The constructor selects the first area when the
 * list is non-empty, and it calls Refresh on the list whenever the localization changes.
 */
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Localization.Services;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.Presentation.ViewModels.Base;

namespace JalbeDex.Presentation.ViewModels.Configuration.Base;

public class BaseConfigurationViewModel : ViewModelBase
{
    public EnhancedObservableCollection<ConfigurationAreaModel> ConfigurationAreas { get; private set; }

    protected readonly AppConfiguration AppConfiguration;

    private ConfigurationAreaModel? _selectedConfigurationAreaModel;

    public ConfigurationAreaModel? SelectedConfigurationAreaModel
    {
        get => GetProperty(ref _selectedConfigurationAreaModel);
        set => SetProperty(ref _selectedConfigurationAreaModel, value, () =>
        {
            ChangeActiveViewModel(value);
        });
    }

    private ViewModelBase? _activeViewModel;

    public ViewModelBase? ActiveViewModel
    {
        get => GetProperty(ref _activeViewModel);
        protected set => SetProperty(ref _activeViewModel, value);
    }

    protected BaseConfigurationViewModel(
        AppConfiguration appConfiguration,
        EnhancedObservableCollection<ConfigurationAreaModel> configurationAreas)
    {
        AppConfiguration = appConfiguration;
        ConfigurationAreas = configurationAreas;

        // An empty list leaves both the selection and ActiveViewModel null.
        if (ConfigurationAreas.Any())
        {
            SelectedConfigurationAreaModel = ConfigurationAreas[0];
        }

        L.Instance.LocalizationChanged += () => ConfigurationAreas.Refresh();
    }

    protected virtual void ChangeActiveViewModel(ConfigurationAreaModel? area)
    {
    }
}
