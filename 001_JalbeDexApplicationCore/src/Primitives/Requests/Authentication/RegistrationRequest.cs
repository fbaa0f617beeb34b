/*
 * Carries sign-up data as JSON with four fields: "email", "username", "password" and "OS". The
 * constructor assigns all four without checking them, so empty or null values pass through
 * unchanged.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Requests.Authentication;

public class RegistrationRequest
{
    private string _email;
    private string _username;
    private string _password;
    private string _operatingSystem;

    [JsonPropertyName("email")]
    public string Email
    {
        get { return _email; }
        set { _email = value; }
    }
    [JsonPropertyName("username")]
    public string Username
    {
        get { return _username; }
        set { _username = value; }
    }
    [JsonPropertyName("password")]
    public string Password
    {
        get { return _password; }
        set { _password = value; }
    }
    /// <summary>
    /// The JSON name is the uppercase "OS", unlike the lowercase names of the other three
    /// properties; renaming this attribute changes the wire format.
    /// </summary>
    [JsonPropertyName("OS")]
    public string OperatingSystem
    {
        get { return _operatingSystem; }
        set { _operatingSystem = value; }
    }

    public RegistrationRequest(string email, string username, string password, string operatingSystem)
    {
        Email = email;
        Username = username;
        Password = password;
        OperatingSystem = operatingSystem;
    }
}
