/*
 * Carries just an email address as JSON "email"; the constructor stores it unchecked.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Requests.Authentication;

public class SendRestoreCodeRequest
{
    private string _email;

    [JsonPropertyName("email")]
    public string Email
    {
        get { return _email; }
        set { _email = value; }
    }

    public SendRestoreCodeRequest(string email)
    {
        Email = email;
    }
}
