/*
 * Carries profile edits as JSON "bio" and "profile_picture".
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Requests.Profile;

public class EditUserProfileRequest
{
    [JsonPropertyName("bio")]
    public string Bio
    {
        get { return _bio; }
        set { _bio = value; }
    }
    [JsonPropertyName("profile_picture")]
    public string ProfilePicture
    {
        get { return _profilePicture; }
        set { _profilePicture = value; }
    }

    /// <summary>
    /// Empty-string defaults mean an unset field serializes as "" rather than null.
    /// </summary>
    private string _bio = string.Empty;
    private string _profilePicture = string.Empty;
}
