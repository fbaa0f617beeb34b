/*
 * Pairs an email with a code as JSON "email" and "code". Note the key here is "code", not "token"
 * as in the restore requests.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Requests.Authentication;

public class VerifyUserRequest
{
    private string _email;
    private string _code;

    [JsonPropertyName("email")]
    public string Email
    {
        get { return _email; }
        set { _email = value; }
    }
    [JsonPropertyName("code")]
    public string Code
    {
        get { return _code; }
        set { _code = value; }
    }

    public VerifyUserRequest(string email, string code)
    {
        Email = email;
        Code = code;
    }
}
