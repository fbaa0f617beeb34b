/*
 * Settings page that links the user's accounts to an external service by submitting a registration
 * token and shows the connection status the service reports. Status is fetched once at
 * construction, on the refresh command and after each successful connect. The token text box is
 * reset to the last token the service accepted whenever the page is opened or the clear command
 * runs. A separate command opens a chat with the service's bot, first through an app link and then
 * through a web link.
 */
using System.Diagnostics;
using CommunityToolkit.Mvvm.Input;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Cerberus;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.ViewModels.Configuration.Base;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Cerberus;

namespace JalbeDex.Presentation.ViewModels.Configuration.Application;

public class CerberusConnectionsViewModel : BaseConfigurationAreaViewModel
{
    public CerberusGenericConfiguration CerberusGenericConfiguration => AppConfiguration.CerberusGenericConfiguration;

    /// <summary>
    /// All network work goes through this service; the view model keeps only the last status and
    /// the last accepted token.
    /// </summary>
    private readonly ICerberusService _cerberusService;
    private readonly IHandlingNotificationManager _handlingNotificationManager;

    public CerberusConnectionsViewModel(ICerberusService cerberusService, AppConfiguration appConfiguration, IHandlingNotificationManager notificationManager)
        : base(appConfiguration, notificationManager)
    {
        _cerberusService = cerberusService;
        _handlingNotificationManager = notificationManager;

        // Fire-and-forget: the constructor does not wait, so CurrentStatus stays null until the
        // call completes. A reported error leaves it null.
        _ = RefreshStatusAsync();
        
        SubmitRegistrationTokenCommand = new AsyncRelayCommand<string>(ConnectAccountsAsync);
        ClearCerberusCodeCommand = new RelayCommand(CancelCerberusCode);
        RefreshStatusCommand = new AsyncRelayCommand(RefreshStatusAsync);
        OpenCerberusBotChat = new RelayCommand(ExecuteOpenCerberusBotChat);
    }

    /// <summary>
    /// Bound to the editable token field; it is not the token that was actually accepted.
    /// </summary>
    private string _cerberusToken = string.Empty;
    public string CerberusToken
    {
        get => _cerberusToken;
        set => SetProperty(ref _cerberusToken, value);
    }

    /// <summary>
    /// Last token the service accepted, held only in memory. It is null until the first successful
    /// connect.
    /// </summary>
    private string? _activeCerberusToken;

    private CerberusStatus? _currentStatus;
    public CerberusStatus? CurrentStatus
    {
        get => _currentStatus;
        private set
        {
            SetProperty(ref _currentStatus, value);
            // HasStatus is computed, so its change has to be raised by hand whenever CurrentStatus
            // is set.
            OnPropertyChanged(nameof(HasStatus));
        }
    }

    public bool HasStatus => CurrentStatus != null;

    public IAsyncRelayCommand<string> SubmitRegistrationTokenCommand { get; }
    public IRelayCommand ClearCerberusCodeCommand { get; }
    public IAsyncRelayCommand RefreshStatusCommand { get; }
    public IRelayCommand OpenCerberusBotChat { get; }

    /// ------------------------------------------------------------------
    /// ACTIONS
    /// ------------------------------------------------------------------
    private async Task ConnectAccountsAsync(string? regToken)
    {
        // Trimming makes input made only of spaces, as well as null, fail the check below.
        var token = regToken?.Trim();

        if (string.IsNullOrWhiteSpace(token))
        {
            _handlingNotificationManager.ShowNotification("Error", "MISSING TOKEN", NotificationType.Error);
            return;
        }

        // A null or empty error string counts as success; any other text is shown to the user
        // as-is.
        var error = await _cerberusService.ConnectAccounts(new CerberusConnect { RegistrationToken = token });
        if (!string.IsNullOrEmpty(error))
        {
            _handlingNotificationManager.ShowNotification("Error", error, NotificationType.Error);
            return;
        }

        // The token is recorded only after the service accepts it, so a failed attempt keeps the
        // previous token for reset.
        _activeCerberusToken = token;
        _handlingNotificationManager.ShowNotification("Success", "GOOD", NotificationType.Success);
        await RefreshStatusAsync();
    }

    private async Task RefreshStatusAsync()
    {
        // GetStatus returns a status together with an error text instead of throwing to report
        // failure.
        var (status, error) = await _cerberusService.GetStatus();

        // On error the previous status is kept and no notification is shown, so refresh failures
        // are silent.
        if (!string.IsNullOrEmpty(error))
            return;

        CurrentStatus = status;
    }

    /// <summary>
    /// Uses the shell to open an app link scheme first. If that throws, it tries the equivalent
    /// https address, and only if both fail is the second exception's message shown.
    /// </summary>
    private void ExecuteOpenCerberusBotChat()
    {
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "tg://resolve?domain=example_signal_bot",
                UseShellExecute = true
            });
        }
        catch
        {
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = "https://t.me/example_signal_bot",
                    UseShellExecute = true
                });
            }
            catch (Exception esEx)
            {
                _handlingNotificationManager.ShowNotification(
                    "Error",
                    $"Failed to open chat with Cerebrus in Telegram: {esEx.Message}",
                    NotificationType.Error);
            }
        }
    }
    /// <summary>
    /// Throws away unsaved edits by restoring the last accepted token, or an empty box if none was
    /// ever accepted.
    /// </summary>
    private void CancelCerberusCode()
    {
        CerberusToken = _activeCerberusToken ?? string.Empty;
    }


    /// <summary>
    /// Each time the page is shown, it discards text left over from an earlier visit that was never
    /// submitted.
    /// </summary>
    public override void OnOpened()
    {
        CerberusToken = _activeCerberusToken ?? string.Empty;
    }

}
