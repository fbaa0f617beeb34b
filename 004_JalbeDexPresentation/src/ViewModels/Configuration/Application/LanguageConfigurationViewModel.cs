/*
 * Exposes every Language value for selection. A command writes the chosen value straight into the
 * shared language configuration.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.Presentation.ViewModels.Configuration.Base;

namespace JalbeDex.Presentation.ViewModels.Configuration.Application;

public class LanguageConfigurationViewModel : BaseConfigurationAreaViewModel
{
    /// <summary>
    /// Enum.GetValues returns the values sorted by their numeric value, and that order is the order
    /// in which they are offered.
    /// </summary>
    public Language[] Languages { get; }
        = Enum.GetValues<Language>();

    public IRelayCommand<Language> LanguageSelectionChanged { get; }

    public LanguageConfigurationViewModel(AppConfiguration appConfiguration,
        IHandlingNotificationManager notificationManager) :
        base(appConfiguration, notificationManager)
    {
        LanguageSelectionChanged = new RelayCommand<Language>(language =>
        {
            // Assigns to the same configuration object given to the base constructor, with no
            // check of the value.
            appConfiguration.LanguageConfiguration.Language = language;
        });
    }
}
