using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Polly;
using Updater.HttpUtilities;
using Updater.Services;
using Timeout = Polly.Timeout;

namespace Updater.Extensions;

public static class ServiceProviderExtensions
{
    /// <summary>
    /// Registers the typed client with the given absolute domain as its base address; each request is
    /// then sent to DomainManager's current domain by DomainSwitchHandler, retried by the domain change
    /// pipeline.
    /// </summary>
    public static IHttpClientBuilder AddDomainChangableAndResilientHttpClient<TImplementation>(
        this IServiceCollection services,
        string domain)
        where TImplementation : class
    {
        return services.AddHttpClient<TImplementation>(client =>
        {
            client.BaseAddress = new Uri(domain);

            client.DefaultRequestHeaders.AcceptEncoding.Clear();
            client.DefaultRequestHeaders.AcceptEncoding.Add(
                new StringWithQualityHeaderValue("gzip"));
        })
        .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
        {
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
        })
        .AddPolicyHandler((sp, _) => CreateDomainChangePipeline(sp))
        .AddHttpMessageHandler<DomainSwitchHandler>();
    }

    /// <summary>
    /// Each try has its own 10-second limit, retried up to 4 times with 1 second between tries; the
    /// domain is switched before the last retry.
    /// </summary>
    private static IAsyncPolicy<HttpResponseMessage> CreateDomainChangePipeline(IServiceProvider serviceProvider)
    {
        var domainManager = serviceProvider.GetRequiredService<DomainManager>();
        var logger = serviceProvider.GetRequiredService<ILogger<DomainManager>>();

        var retryPolicy = Policy<HttpResponseMessage>
            .Handle<TaskCanceledException>()
            .Or<HttpRequestException>()
            .Or<Timeout.TimeoutRejectedException>()
            .WaitAndRetryAsync(
                4,
                _ => TimeSpan.FromSeconds(1),
                async (outcome, timespan, retryNr, _) =>
                {
                    if (retryNr == 3)
                    {
                        logger.LogWarning("RetrySwitchingDomain: {Seconds}", timespan.TotalSeconds);
                        await domainManager.SwitchDomain();
                    }
                    else
                    {
                        logger.LogWarning("Retry: {Seconds}", timespan.TotalSeconds);
                    }
                });

        var timeoutPolicy = Policy.TimeoutAsync<HttpResponseMessage>(TimeSpan.FromSeconds(10), Timeout.TimeoutStrategy.Pessimistic);

        return Policy.WrapAsync(retryPolicy, timeoutPolicy);
    }
}
