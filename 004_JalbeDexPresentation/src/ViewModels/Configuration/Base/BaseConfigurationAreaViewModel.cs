/*
 * Holds the application configuration and notification manager that a settings area's view model
 * shares with its subclasses, and gives derived areas an OnOpened hook that does nothing unless
 * overridden.
 */
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.Presentation.ViewModels.Base;

namespace JalbeDex.Presentation.ViewModels.Configuration.Base;

public class BaseConfigurationAreaViewModel : ViewModelBase
{
    protected AppConfiguration AppConfiguration;
    protected IHandlingNotificationManager NotificationManager;
    protected BaseConfigurationAreaViewModel(
        AppConfiguration appConfiguration,
        IHandlingNotificationManager notificationManager)
    {
        AppConfiguration = appConfiguration;
        NotificationManager = notificationManager;
    }

    public virtual void OnOpened()
    {
    }
}
