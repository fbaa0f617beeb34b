using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.WS;

/// <summary>
/// TigerX 鉴权临时 API 密钥登录
/// </summary>
public sealed class LoginRequest
{
    /// <summary>
    /// WS action
    /// </summary>
    [JsonPropertyName("action")]
    public string Action { get; set; } = "login";

    /// <summary>
    /// 参数
    /// </summary>
    [JsonPropertyName("args")]
    public required LoginRequestArgs Args { get; set; }
}

/// <summary>
/// Holds only the login credentials; they are nested under "args" while the parent sets "action".
/// All three are required strings, so the timestamp is sent as text and the caller must compute the
/// signature.
/// </summary>
public sealed class LoginRequestArgs
{
    /// <summary>
    /// 公钥（需参考文档1.9）
    /// </summary>
    [JsonPropertyName("apiKey")]
    public required string ApiKey { get; set; }

    /// <summary>
    /// 当前时间戳（需参考文档1.9）
    /// </summary>
    [JsonPropertyName("timestamp")]
    public required string Timestamp { get; set; }

    /// <summary>
    /// 签名（需参考文档1.9）
    /// </summary>
    [JsonPropertyName("sign")]
    public required string Sign { get; set; }
}
