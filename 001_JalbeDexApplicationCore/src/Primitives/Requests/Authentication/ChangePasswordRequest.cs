/*
 * Carries a password together with a token, serialized by System.Text.Json under the lowercase
 * names "password" and "token". The constructor sets both and stores null as given.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Requests.Authentication;

public class ChangePasswordRequest
{
    private string _password;
    private string _token;

    [JsonPropertyName("password")]
    public string Password
    {
        get { return _password; }
        set { _password = value; }
    }
    [JsonPropertyName("token")]
    public string Token
    {
        get { return _token; }
        set { _token = value; }
    }

    public ChangePasswordRequest(string password, string token)
    {
        Password = password;
        Token = token;
    }
}
