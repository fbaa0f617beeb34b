/*
 * User profile read from JSON with snake_case property names. Bio, ProfilePictureId and
 * ProfilePicture raise change notifications through SetProperty; UserId and Username do not.
 */
using JalbeDex.ApplicationCore.Utilities;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Models.Profile;

public class Profile: NotifyPropertyChangedBase
{
    [JsonPropertyName("user_id")]
    public string UserId { get; set; } 
    
    [JsonPropertyName("username")]
    public string Username { get; set; }

    [JsonPropertyName("bio")] 
    public string Bio
    {
        get;
        set => SetProperty(ref field, value);
    } = string.Empty;

    /// <summary>
    /// This property has no JsonPropertyName attribute, so it binds to the JSON name
    /// "ProfilePictureId".
    /// </summary>
    public long? ProfilePictureId
    {
        get;
        set => SetProperty(ref field, value);
    }

    [JsonPropertyName("profile_picture")]
    public string? ProfilePicture
    {
        get;
        set => SetProperty(ref field, value);
    }

}
