using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Responses.Configuration.Referral;

public class ReferralCodeResponse
{
    /// <summary>
    /// Snake_case names are fixed per property; properties without defaults stay null when their
    /// keys are absent.
    /// </summary>
    [JsonPropertyName("referral_code")]
    public string ReferralCode { get; set; }

    /// <summary>
    /// Stays null when no referee is linked or the key is missing.
    /// </summary>
    [JsonPropertyName("referee_id")]
    public string RefereeId { get; set; }

    /// <summary>
    /// Check the status of the recommender code.
    /// </summary>
    [JsonPropertyName("referral_code_status")]
    public bool ReferralCodeStatus { get; set; }

    /// <summary>
    /// Kept as raw strings, so the format is whatever the service sends and callers must parse it
    /// themselves before comparing against ReferralCodeExpireAt.
    /// </summary>
    [JsonPropertyName("referral_code_created_at")]
    public string ReferralCodeCreatedAt { get; set; }

    /// <summary>
    /// Recommendation code expiration date.
    /// </summary>
    [JsonPropertyName("referral_code_expire_at")]
    public string ReferralCodeExpireAt { get; set; }
}
