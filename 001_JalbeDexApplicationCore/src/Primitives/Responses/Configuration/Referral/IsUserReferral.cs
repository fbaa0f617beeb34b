using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Responses.Configuration.Referral;

/// <summary>
/// 사용자가 요청한 경우 추천인 여부를 조회 합니다.
/// </summary>
public class IsUserReferral
{
    /// <summary>
    /// Mapped to snake_case keys, unlike the camelCase exchange models, so the naming policy must
    /// not be relied on here.
    /// </summary>
    [JsonPropertyName("user_id")]
    public string UserID { get; set; }

    /// <summary>
    /// A missing "is_referral" key deserializes as false, the same as an explicit non-referral.
    /// </summary>
    [JsonPropertyName("is_referral")]
    public bool IsReferral { get; set; }
}
