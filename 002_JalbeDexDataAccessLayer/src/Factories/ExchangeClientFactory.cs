/*
 * Builds TigerXApi clients and returns a new instance on each call. One method passes an optional
 * WebProxy to the client constructor, and the other passes an ApiKeyConfigurationModel; the stored
 * HTTP client factory takes part in neither.
 */
using System.Net;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.TigerX;

namespace JalbeDex.DataAccessLayer.Factories;

/// <summary>
/// Creates exchange client instances on demand.
/// </summary>
public class ExchangeClientFactory(IHttpClientFactory httpClientFactory)
{
    private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;

    public TigerXApi CreateTigerXApi(WebProxy? apiKeyConfigurationModel)
        => new(apiKeyConfigurationModel);

    public TigerXApi CreateTigerXApiToValidate(ApiKeyConfigurationModel apiKeyConfigurationModel)
        => new(apiKeyConfigurationModel);
}
