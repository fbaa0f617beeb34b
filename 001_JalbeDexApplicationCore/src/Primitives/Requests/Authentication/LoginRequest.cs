/*
 * Carries login credentials as JSON "email" and "password". Its only constructor takes both, and
 * System.Text.Json binds such constructor parameters to properties by name when deserializing.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Requests.Authentication;

public class LoginRequest
{
    private string _email;
    private string _password;

    [JsonPropertyName("email")]
    public string Email
    {
        get { return _email; }
        set { _email = value; }
    }
    [JsonPropertyName("password")]
    public string Password
    {
        get { return _password; }
        set { _password = value; }
    }

    public LoginRequest(string email, string password)
    {
        Email = email;
        Password = password;
    }
}
