using System.Text.Json.Serialization;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Errors;
using CryptoExchange.Net.Objects.Sockets;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX;

public sealed class TigerXResult<T>
{
    [JsonPropertyName("code")]
    public int Code { get; set; }

    [JsonPropertyName("message")]
    public string Message { get; set; } = string.Empty;

    [JsonPropertyName("data")]
    public T? Data { get; init; }

    /// <summary>
    /// These members are left out of JSON serialization, so the caller must set them after
    /// deserializing.
    /// </summary>
    [JsonIgnore]
    public TimeSpan RequestDuration { get; set; }
    [JsonIgnore]
    public bool Success { get; set; }

    /// <summary>
    /// Convert a failed <see cref="TigerXResult{T}"/> into a CryptoExchange.Net
    /// <see cref="Error"/> instance suitable for returning from
    /// <see cref="CallResult{T}"/>. The numeric <see cref="Code"/> becomes the
    /// server error code, <see cref="Message"/> the error message and
    /// <paramref name="title"/> the error description.
    /// </summary>
    public Error ToError(string title = "Binance TigerX") =>
        new ServerError(Code, new ErrorInfo(ErrorType.Unknown, false, string.Empty), null)
        {
            Message = Message,
            ErrorDescription = title
        };
}
