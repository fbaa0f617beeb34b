/*
 * Models a launcher HTTP reply: the status code stays out of JSON, and the derived type adds
 * tokens plus a shared 500 instance.
 */
using System.Net;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Responses.Launcher;

public abstract class LauncherResponseBase
{
    [JsonIgnore]
    public HttpStatusCode StatusCode { get; set; }

    private string _error;
    [JsonPropertyName("error")]
    public string Error
    {
        get => _error;
        // Null stays null; other text is stored lowercased, so "Invalid" reads back as "invalid".
        set => _error = value?.ToLower()!;
    }

    public bool IsSuccess()
    {
        var statusCode = (int)StatusCode;
        // Inclusive 2xx range: 204 succeeds, 300 does not.
        return statusCode >= 200 && statusCode <= 299;
    }
}

public class LauncherResponse:LauncherResponseBase
{
    public static LauncherResponse UnexpectedError = new LauncherResponse()
    {
        StatusCode = HttpStatusCode.InternalServerError,
    };

    [JsonIgnore]
    public string? Authorization { get; set; }

    [JsonPropertyName("refreshToken")]
    public string? RefreshToken { get; set; }
}
