/*
 * Carries a referral code as JSON "referral_code"; with no constructor it stays null until set.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Requests.Configuration.Referral;

public class ReferralRequest
{
    private string _referralCode;

    [JsonPropertyName("referral_code")]
    public string ReferralCode
    {
        get { return _referralCode; }
        set { _referralCode = value; }
    }
}
