/*
 * Keeps one in-memory Profile for the signed-in user in step with the profile service. Edits go
 * through UpdateProfile, which sends only the non-null field. On success it copies the returned
 * profile into the cached instance; on failure it shows an error notification. It reports the
 * outcome as a bool. Fetching copies the server profile in, and when no picture is stored it
 * generates one from the username's first character and uploads it.
 */
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Interfaces.UserManager;
using JalbeDex.ApplicationCore.Primitives.Models.Profile;
using JalbeDex.ApplicationCore.Primitives.Requests.Profile;
using JalbeDex.ApplicationCore.Services;

namespace JalbeDex.DataAccessLayer.Managers;

public class UserProfileManager : IUserProfileManager
{
    private readonly IProfileService _profileService;
    private readonly IHandlingNotificationManager _notificationManager;

    /// <summary>
    /// Created once and only its properties are overwritten, so holders of CurrentUserProfile see
    /// every later change.
    /// </summary>
    private readonly Profile _currentUserProfile;

    public Profile CurrentUserProfile => _currentUserProfile;

    public UserProfileManager(IProfileService profileService, IHandlingNotificationManager notificationManager)
    {
        _profileService = profileService;
        _notificationManager = notificationManager;

        _currentUserProfile = new Profile();
    }

    public async Task UpdateBio(string bio)
    {
        if (await UpdateProfile(bio, null))
            CurrentUserProfile.Bio = bio;
    }

    public async Task UpdateProfilePicture(string profilePicture)
    {
        // The tick count just changes on each successful upload; nothing returned by the service
        // is used here.
        if (await UpdateProfile(null, profilePicture))
            CurrentUserProfile.ProfilePictureId = DateTime.Now.Ticks;
    }

    /// <summary>
    /// Being async void, the picture upload it may start is not awaited by
    /// FetchAndUpdateCurrentUserProfile.
    /// </summary>
    private async void SetCurrentUserProfile(Profile userProfile)
    {
        CurrentUserProfile.UserId = userProfile.UserId;

        CurrentUserProfile.Username = userProfile.Username;

        CurrentUserProfile.Bio = userProfile.Bio;

        if (!string.IsNullOrEmpty(userProfile.ProfilePicture))
            CurrentUserProfile.ProfilePicture = userProfile.ProfilePicture;
        else
        {
            // Username was copied just above, so the initial comes from the fetched profile.
            var generatedProfilePicture =  ImageHelper.GenerateBase64Image(CurrentUserProfile.Username
                .FirstOrDefault());

            await UpdateProfile(null, generatedProfilePicture);
        }
    }

    /// <summary>
    /// Unlike SetCurrentUserProfile, this copies ProfilePicture even when it is empty.
    /// </summary>
    private void UpdateCurrentUserProfile(Profile userProfile)
    {
        CurrentUserProfile.UserId = userProfile.UserId;

        CurrentUserProfile.Username = userProfile.Username;

        CurrentUserProfile.Bio = userProfile.Bio;

        CurrentUserProfile.ProfilePicture = userProfile.ProfilePicture;
    }

    /// <summary>
    /// A failed fetch is ignored and leaves the cached profile unchanged.
    /// </summary>
    public async Task FetchAndUpdateCurrentUserProfile()
    {
        (await _profileService.GetCurrentUserProfile()).Switch(SetCurrentUserProfile, _ => { });
    }

    public async Task DeleteProfilePicture()
    {
        var deleteProfilePictureResult = await _profileService.DeleteUserProfilePicture();

        // T1 is the failure case and carries the message shown.
        if (deleteProfilePictureResult.IsT1)
        {
            _notificationManager.ShowNotification(LocalizationManager.GetTranslation("Profile_ProfilePictureErrorTitle"),
                deleteProfilePictureResult.AsT1, NotificationType.Error);
            return;
        }

        // Refetching lets the cache pick up the server state, including a regenerated picture when
        // none remains.
        await FetchAndUpdateCurrentUserProfile();
    }

    private async Task<bool> UpdateProfile(string? bio = null, string? profilePicture = null)
    {
        var request = new EditUserProfileRequest
        {
            Bio = bio, ProfilePicture = profilePicture
        };

        var result = await _profileService.EditUserProfile(request);

        // T0 (success) copies the returned profile; T1 sends its message to ShowNotification.
        result.Switch(UpdateCurrentUserProfile, ShowNotification);
        var isSuccess = result.IsT0;

        return isSuccess;
    }

    private void ShowNotification(string message)
    {
        _notificationManager.ShowNotification(LocalizationManager.GetTranslation("Notification_ErrorTitle"),
            message, NotificationType.Error);
    }
}
