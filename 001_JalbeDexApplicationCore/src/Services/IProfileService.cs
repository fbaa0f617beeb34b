/*
 * Profile API calls that return OneOf results: a profile list, the current profile, an edited
 * profile, or a bool for picture deletion. Each call has a string as its alternative result.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Profile;
using JalbeDex.ApplicationCore.Primitives.Requests.Profile;
using System.Collections.Generic;
using System.Threading.Tasks;
using OneOf;

namespace JalbeDex.ApplicationCore.Services;

public interface IProfileService
{
    Task<OneOf<List<Profile>, string>> GetProfiles(GetProfilesRequest request);
    Task<OneOf<Profile, string>> GetCurrentUserProfile();
    Task<OneOf<Profile, string>> EditUserProfile(EditUserProfileRequest profile);
    Task<OneOf<bool, string>> DeleteUserProfilePicture();
}
