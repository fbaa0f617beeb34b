/*
 * Chart settings screen with one concrete area. Selecting the ChartGeneric area shows a
 * ChartGenericConfigurationViewModel that this screen creates and disposes. Any other area, or no
 * selection, leaves ActiveViewModel null.
 */
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.ViewModels.Configuration.Application;
using JalbeDex.Presentation.ViewModels.Configuration.Base;

namespace JalbeDex.Presentation.ViewModels.Configuration.Chart;

public sealed class ChartConfigurationViewModel : BaseConfigurationViewModel
{
    private readonly ILogger<ChartConfigurationViewModel> _logger;
    private readonly ChartGenericConfigurationViewModel _chartGenericConfigurationViewModel;

    protected override void ChangeActiveViewModel(ConfigurationAreaModel? area)
    {
        ActiveViewModel = area?.Type == ConfigurationAreaType.ChartGeneric
            ? _chartGenericConfigurationViewModel
            : null;
    }

    public ChartConfigurationViewModel(
        ILogger<ChartConfigurationViewModel> logger,
        AppConfiguration appConfiguration,
        IHandlingNotificationManager notificationManager,
        IPaywall paywall)
        : base(appConfiguration, ConfigurationAreasMapper.ChartConfigurationAreas)
    {
        _logger = logger;
        _chartGenericConfigurationViewModel = new(appConfiguration, notificationManager, paywall);

        // The base constructor selects the first area before this body runs, so an override called
        // at that point would still find _chartGenericConfigurationViewModel null. Calling again
        // here attaches the real child view model.
        ChangeActiveViewModel(SelectedConfigurationAreaModel);
    }

    public override void Dispose()
    {
        // The child view model is created and owned here, so it is disposed before the base class.
        _chartGenericConfigurationViewModel.Dispose();
        base.Dispose();
    }
}
