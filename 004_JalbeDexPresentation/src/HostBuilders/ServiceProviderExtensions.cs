/*
 * Registers typed or named HttpClients through IHttpClientFactory, with all three overloads
 * building the same pipeline. ConfigureClient sets the base address from DomainManager's current
 * domain plus a path segment, and advertises gzip. The primary handler decompresses gzip and
 * deflate responses. The Polly policy from ResilienceManager.CreateDomainChangePipeline is added
 * before DomainSwitchHandler, so it is the outer handler and each attempt it makes goes through
 * DomainSwitchHandler. DomainSwitchHandler must itself be registered in the container for the
 * factory to resolve it.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Polly;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using JalbeDex.DataAccessLayer.HttpUtilities;
using JalbeDex.DataAccessLayer.Services.ServerQueryServices;


namespace JalbeDex.Presentation.HostBuilders;

public static class ServiceProviderExtensions
{
    /// <summary>
    /// Typed client that consumers receive as TClient, backed by TImplementation.
    /// </summary>
    public static IHttpClientBuilder AddDomainChangableAndResilientHttpClient<TClient, TImplementation>(
        this IServiceCollection services,
        string pathSegment)
        where TClient : class
        where TImplementation : class, TClient
    {
        return services.AddHttpClient<TClient, TImplementation>((provider, client) =>
        {
            ConfigureClient(provider, client, pathSegment);
        })
        .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
        {
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
        })
        .AddPolicyHandler((sp, _) => ResilienceManager.CreateDomainChangePipeline(sp))
        .AddHttpMessageHandler<DomainSwitchHandler>();
    }

    /// <summary>
    /// Typed client registered and resolved under its own type.
    /// </summary>
    public static IHttpClientBuilder AddDomainChangableAndResilientHttpClient<TImplementation>(
        this IServiceCollection services,
        string pathSegment)
        where TImplementation : class
    {
        return services.AddHttpClient<TImplementation>((provider, client) =>
        {
            ConfigureClient(provider, client, pathSegment);
        })
        .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
        {
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
        })
         .AddPolicyHandler((sp, _) => ResilienceManager.CreateDomainChangePipeline(sp))
         .AddHttpMessageHandler<DomainSwitchHandler>();
    }

    /// <summary>
    /// Named client that is obtained from IHttpClientFactory by clientName.
    /// </summary>
    public static IHttpClientBuilder AddDomainChangableAndResilientHttpClient(
        this IServiceCollection services,
        string clientName,
        string pathSegment)
    {
        return services.AddHttpClient(clientName, (provider, client) =>
        {
            ConfigureClient(provider, client, pathSegment);
        })
        .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
        {
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
        })
        .AddPolicyHandler((sp, _) => ResilienceManager.CreateDomainChangePipeline(sp))
        .AddHttpMessageHandler<DomainSwitchHandler>();
    }

    /// <summary>
    /// Runs each time the factory creates a client, so the base address reflects the domain current
    /// at that moment; clients created earlier keep their old address.
    /// </summary>
    private static void ConfigureClient(IServiceProvider serviceProvider, HttpClient client, string pathSegment)
    {
        DomainManager domainManager = serviceProvider.GetRequiredService<DomainManager>();
        Uri baseUri = domainManager.GetCurrentDomain(true);

        // The trailing slash keeps relative request paths under the segment. A base ending in "/"
        // plus segment "orders" gives base + "orders/", and a request for "list" resolves to base
        // + "orders/list".
        client.BaseAddress = new Uri(baseUri, $"{pathSegment}/");

        // Clearing first leaves gzip as the only default Accept-Encoding value on this client.
        client.DefaultRequestHeaders.AcceptEncoding.Clear();
        client.DefaultRequestHeaders.AcceptEncoding.Add(
            new StringWithQualityHeaderValue("gzip"));
    }
}
