/*
 * Backs the profile settings area by wrapping profile, authentication, configuration and layout
 * services behind commands that a view binds to. Bio and avatar commands forward to the user
 * profile manager. CurrentUserProfile is read straight from that manager, so a view sees changes
 * only when it reads that property again. Export and import commands take a file path from the
 * view and hand it to the configuration manager or the layout service. Logout clears the stored
 * refresh token and then shuts the WPF application down.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Interfaces.UserManager;
using JalbeDex.ApplicationCore.Primitives.Models.Profile;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.DataAccessLayer.Managers;
using JalbeDex.Presentation.SystemSpecific;
using JalbeDex.Presentation.ViewModels.Configuration.Base;

namespace JalbeDex.Presentation.ViewModels.Configuration.Application;

public class ProfileViewModel : BaseConfigurationAreaViewModel
{
    private readonly IUserProfileManager _userProfileManager;
    private readonly AppConfigurationManager _appConfigurationManager;
    private readonly IAuthenticator _authenticator;
    private readonly ILayoutExportImportService _layoutExportImportService;

    public ProfileViewModel(
        AppConfiguration appConfiguration,
        AppConfigurationManager appConfigurationManager,
        IUserProfileManager userProfileManager,
        IAuthenticator authenticator,
        IHandlingNotificationManager notificationManager,
        ILayoutExportImportService layoutExportImportService)
        : base(appConfiguration, notificationManager)
    {
        _userProfileManager = userProfileManager;
        _authenticator = authenticator;
        _appConfigurationManager = appConfigurationManager;
        _layoutExportImportService = layoutExportImportService;
        // The object-typed handlers check or ignore the parameter themselves.
        // ResetConfigurationCommand takes no parameter and awaits the configuration manager's
        // reset.
        SaveBioCommand = new RelayCommand<object>(SaveBio);
        ResetConfigurationCommand = new AsyncRelayCommand(async () => await appConfigurationManager.ResetAsync());
        CancelEditBioCommand = new RelayCommand<object>(CancelEditBio);
        ChangeAvatarCommand = new RelayCommand<object>(ChangeAvatarAsync);
        DeleteAvatarCommand = new RelayCommand<object>(DeleteUserAvatarAsync);
        LogoutCommand = new RelayCommand<object>(Logout);
        // Target-typed new builds each AsyncRelayCommand<string?> from its property type, and the
        // view passes the chosen file path as the command parameter.
        ExportConfigurationCommand = new(ExportConfigurationAsync);
        ImportConfigurationCommand = new(ImportConfigurationAsync);
        ExportLayoutCommand = new(ExportLayoutAsync);
        ImportLayoutCommand = new(ImportLayoutAsync);
    }

    /// <summary>
    /// The value is fetched from the profile manager on every read, so raising a change
    /// notification for it makes bindings pick up the stored profile again.
    /// </summary>
    public Profile? CurrentUserProfile => _userProfileManager.CurrentUserProfile;

    public ICommand SaveBioCommand { get; }
    public ICommand ResetConfigurationCommand { get; }
    public ICommand CancelEditBioCommand { get; }
    public ICommand ChangeAvatarCommand { get; }
    public ICommand DeleteAvatarCommand { get; }
    public ICommand LogoutCommand { get; }

    public AsyncRelayCommand<string?> ExportConfigurationCommand { get; }

    public AsyncRelayCommand<string?> ImportConfigurationCommand { get; }

    public AsyncRelayCommand<string?> ExportLayoutCommand { get; }

    public AsyncRelayCommand<string?> ImportLayoutCommand { get; }

    private async void SaveBio(object bioObject)
    {
        // A parameter that is not a string is ignored. A whitespace-only bio is stored as empty,
        // so "   " is saved as "".
        if (bioObject is not string bio) return;
        if (string.IsNullOrWhiteSpace(bio)) bio = string.Empty;
        await _userProfileManager.UpdateBio(bio);
    }

    private async void DeleteUserAvatarAsync(object parameter)
    {
        await _userProfileManager.DeleteProfilePicture();
    }

    private void CancelEditBio(object bio)
    {
        // The bio box reads the stored bio again, dropping the unsaved edit.
        OnPropertyChanged(nameof(CurrentUserProfile));
    }

    private async void ChangeAvatarAsync(object imagePathSource)
    {
        if (imagePathSource is string filePath)
        {
            // The image file is converted to base64 before the profile is updated. If conversion
            // fails, the helper's error message is shown as an error notification and the avatar
            // is left as it was.
            if (ImageHelper.TryGetBase64Image(filePath, out var base64Image,
                    out var errorMessage))
                await _userProfileManager.UpdateProfilePicture(base64Image);
            else
                NotificationManager.ShowNotification(
                    "Unable to change avatar",
                    errorMessage,
                    NotificationType.Error);
        }
    }

    private void Logout(object parameter)
    {
        // The token is cleared before Shutdown because Shutdown ends the application.
        _authenticator.ForgetRefreshToken();
        System.Windows.Application.Current.Shutdown();
    }

    private async Task ExportConfigurationAsync(string? path)
    {
        // In each of the four export and import handlers, a null path makes the call a no-op.
        if (path == null) return;
        await _appConfigurationManager.ExportAsync(path);
    }

    private async Task ImportConfigurationAsync(string? path)
    {
        if (path == null) return;
        await _appConfigurationManager.ImportAsync(path);
    }

    private async Task ExportLayoutAsync(string? path)
    {
        if (path == null) return;
        await _layoutExportImportService.ExportLayoutAsync(path);
    }

    private async Task ImportLayoutAsync(string? path)
    {
        if (path == null) return;
        await _layoutExportImportService.ImportLayoutAsync(path);
    }
}
