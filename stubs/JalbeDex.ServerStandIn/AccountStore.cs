// Stand-in for the product server's accounts: kept in memory; a code that would be mailed is
// written to the log instead.
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace JalbeDex.ServerStandIn;

public sealed class Account
{
    public required string Id { get; init; }
    public required string Email { get; init; }
    public string Username { get; set; } = string.Empty;
    public byte[] Salt { get; set; } = [];
    public byte[] PasswordHash { get; set; } = [];
    public bool Verified { get; set; }
    public string? VerificationCode { get; set; }
    public string? RestoreCode { get; set; }
    public bool RestoreCodeVerified { get; set; }
    public string? RefreshToken { get; set; }
    /// <summary>
    /// Null: no licence. Only the test-only route sets it.
    /// </summary>
    public string? Licence { get; set; }
    public string Bio { get; set; } = string.Empty;
    public string? ProfilePicture { get; set; }
    public long? ProfilePictureId { get; set; }
    /// <summary>
    /// The synced settings (001's ServerConfigurationDTO as sent); null until the client sends some.
    /// </summary>
    public System.Text.Json.Nodes.JsonObject? Configuration { get; set; }
    /// <summary>
    /// AES key and IV per device (001's AesEncryptionModel as sent).
    /// </summary>
    public Dictionary<Guid, System.Text.Json.Nodes.JsonObject> DeviceKeys { get; } = new();
    /// <summary>
    /// Cerberus levels as 001's CerberusCreatedLevel, in the order they were added.
    /// </summary>
    public List<System.Text.Json.Nodes.JsonObject> CerberusLevels { get; } = new();
    /// <summary>
    /// The registration token of the last ConnectAccounts call and when it came; null until then.
    /// </summary>
    public string? CerberusRegistrationToken { get; set; }
    public DateTime CerberusConnectedAt { get; set; }
    public readonly object Lock = new();
}

public sealed class AccountStore
{
    private readonly ConcurrentDictionary<string, Account> _byEmail = new(StringComparer.OrdinalIgnoreCase);
    private readonly ILogger<AccountStore> _logger;

    public AccountStore(ILogger<AccountStore> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// The last code "mailed" to each address, for the test-only mailbox route.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _lastMailedCode = new(StringComparer.OrdinalIgnoreCase);

    public string? LastMailedCode(string email) => _lastMailedCode.TryGetValue(email, out var code) ? code : null;

    public Account? Find(string? email) =>
        email is not null && _byEmail.TryGetValue(email, out var account) ? account : null;

    public Account? FindById(string? id) =>
        _byEmail.Values.FirstOrDefault(a => a.Id == id);

    public Account? FindByRefreshToken(string refreshToken) =>
        _byEmail.Values.FirstOrDefault(a => a.RefreshToken is not null &&
                                            CryptographicOperations.FixedTimeEquals(
                                                System.Text.Encoding.UTF8.GetBytes(a.RefreshToken),
                                                System.Text.Encoding.UTF8.GetBytes(refreshToken)));

    public Account? Create(string email, string username, string password)
    {
        var account = new Account { Id = Guid.NewGuid().ToString("N"), Email = email, Username = username };
        SetPassword(account, password);
        return _byEmail.TryAdd(email, account) ? account : null;
    }

    public static void SetPassword(Account account, string password)
    {
        account.Salt = RandomNumberGenerator.GetBytes(16);
        account.PasswordHash = HashPassword(password, account.Salt);
    }

    public static bool CheckPassword(Account account, string password) =>
        CryptographicOperations.FixedTimeEquals(HashPassword(password, account.Salt), account.PasswordHash);

    private static byte[] HashPassword(string password, byte[] salt) =>
        Rfc2898DeriveBytes.Pbkdf2(password, salt, 100_000, HashAlgorithmName.SHA256, 32);

    /// <summary>
    /// A fresh six-digit code, "mailed" by writing it to the log.
    /// </summary>
    public string MailCode(string email, string purpose)
    {
        var code = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
        _logger.LogInformation("Mail to {Email}: {Purpose} code {Code}", email, purpose, code);
        _lastMailedCode[email] = code;
        return code;
    }
}
