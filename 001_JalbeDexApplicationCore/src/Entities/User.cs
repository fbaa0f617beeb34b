/*
 * Stores a user's name, email and two tokens as mutable strings that start empty; only setting
 * AuthorizationToken notifies subscribers through AuthorizationTokenUpdated.
 */
namespace JalbeDex.ApplicationCore.Entities;

public class User
{
    private string? _username = string.Empty;
    public Action<string?>? AuthorizationTokenUpdated;

    public string? Username
    {
        get => _username;
        set => _username = value;
    }

    private string? _email = string.Empty;
    public string? Email
    {
        get => _email;
        set => _email = value;
    }

    private string? _authorizationToken = string.Empty;
    public string? AuthorizationToken
    {
        get => _authorizationToken;
        set
        {
            _authorizationToken = value;
            // The handler runs after the field is stored, so it can read the new value back; null
            // is passed on too.
            AuthorizationTokenUpdated?.Invoke(value);
        }
    }

    private string? _refreshToken = string.Empty;
    public string? RefreshToken
    {
        get => _refreshToken;
        set => _refreshToken = value;
    }
}
