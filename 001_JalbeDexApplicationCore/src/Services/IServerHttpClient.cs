/*
 * Minimal HTTP client: a typed GET, and a POST of a JSON string with an optional authorization
 * token.
 */
using JalbeDex.ApplicationCore.Primitives.Responses.Launcher;
using System.Threading.Tasks;

namespace JalbeDex.ApplicationCore.Services;

public interface IServerHttpClient
{
    Task<T> GetAsync<T>(string uri);

    Task<LauncherResponse> PostAsync(string uri, string jsonBody, string authorizationToken = null);
}
