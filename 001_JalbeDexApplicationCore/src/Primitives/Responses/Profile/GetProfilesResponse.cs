/*
 * Wraps the profile list that JSON carries under the "profiles" key.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Profile;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Responses.Profile;


public class GetProfilesResponse
{
    [JsonPropertyName("profiles")]
    public List<Primitives.Models.Profile.Profile> Profiles { get; set; }
}
