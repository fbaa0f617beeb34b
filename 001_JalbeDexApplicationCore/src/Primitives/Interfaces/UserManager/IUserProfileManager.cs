/*
 * Holds the current user's Profile. It can update the bio or the picture, delete the picture, or
 * fetch and refresh the profile; every change is asynchronous.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Profile;
using System.Threading.Tasks;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.UserManager
{
    public interface IUserProfileManager
    {
        Profile CurrentUserProfile { get; }
        Task UpdateBio(string bio);
        Task UpdateProfilePicture(string profilePicture);
        Task DeleteProfilePicture();
        Task FetchAndUpdateCurrentUserProfile();
    }
}
