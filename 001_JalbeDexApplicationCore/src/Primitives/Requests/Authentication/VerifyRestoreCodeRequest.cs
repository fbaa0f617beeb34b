/*
 * Pairs an email with a token as JSON "email" and "token". The constructor sets both, and neither
 * value is validated or trimmed.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Requests.Authentication;

public class VerifyRestoreCodeRequest
{
    private string _email;
    private string _token;

    [JsonPropertyName("email")]
    public string Email
    {
        get { return _email; }
        set { _email = value; }
    }
    [JsonPropertyName("token")]
    public string Token
    {
        get { return _token; }
        set { _token = value; }
    }

    public VerifyRestoreCodeRequest(string email, string token)
    {
        Email = email;
        Token = token;
    }
}
