using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Paywall;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.Presentation.ViewModels.Base;


namespace JalbeDex.Presentation.ViewModels.Paywall;
/// <summary>
/// Paid features shared ViewModel to use as AccessDenied View and Condition view model for reactivate on SubscriptionStatus change
/// </summary>
public class PaidFeatureViewModel : ViewModelBase, IPaidFeature
{
    private ViewModelBase? _activeViewModel;

    public ViewModelBase? ActiveViewModel
    {
        get => GetProperty(ref _activeViewModel);
        set => SetProperty(ref _activeViewModel, value);
    }

    /// <summary>
    /// The configuration and notification manager parameters are accepted but not stored.
    /// </summary>
    public PaidFeatureViewModel(AppConfiguration appConfiguration, IHandlingNotificationManager notificationManager,IPaywall paywall)
    {
        Paywall = paywall;
        AccessDeniedCommand = new AsyncRelayCommand(async () =>
        {
        });
    }

    public ICommand AccessDeniedCommand { get; }

    /// <summary>
    /// To check the status of the subscription
    /// </summary>
    public IPaywall Paywall { get; }

    /// <summary>
    /// Defaults to true; set it to false at construction to use the view model without paid gating.
    /// </summary>
    public bool IsPaidFeature { get; init; } = true;
}
