/*
 * Wraps a list of Profile models under JSON "profiles". The list starts null, and the setter keeps
 * the caller's reference rather than a copy.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using JalbeDex.ApplicationCore.Primitives.Models.Profile;

namespace JalbeDex.ApplicationCore.Primitives.Requests.Profile;

public class GetProfilesRequest
{
    private List<Primitives.Models.Profile.Profile> _profiles;

    [JsonPropertyName("profiles")]
    public List<Primitives.Models.Profile.Profile> Profiles
    {
        get { return _profiles; }
        set { _profiles = value; }
    }
}
