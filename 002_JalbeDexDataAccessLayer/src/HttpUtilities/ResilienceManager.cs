/*
 * Builds Polly policies. The HTTP pipeline gives each attempt a 10-second timeout and retries
 * failures up to four times, one second apart. On the third retry it switches the DomainManager
 * domain. The exchange policy retries ExchangeException without limit and backs off exponentially
 * up to a cap.
 */
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.DataAccessLayer.Services.ServerQueryServices;
using Timeout = Polly.Timeout;

namespace JalbeDex.DataAccessLayer.HttpUtilities;

public static class ResilienceManager
{
    public static IAsyncPolicy<HttpResponseMessage> CreateDomainChangePipeline(IServiceProvider serviceProvider)
    {
        var domainManager = serviceProvider.GetRequiredService<DomainManager>();
        var logger = serviceProvider.GetRequiredService<ILogger<DomainManager>>();

        // Only exceptions are handled, so an HTTP error status is returned without a retry.
        var retryPolicy = Policy<HttpResponseMessage>
            .Handle<TaskCanceledException>()
            .Or<HttpRequestException>()
            .Or<Timeout.TimeoutRejectedException>()
            .WaitAndRetryAsync(
                4,
                _ => TimeSpan.FromSeconds(1),
                async (outcome, timespan, retryNr, _) =>
                {
                    // retryNr starts at 1, so the domain switches before the fourth attempt, and
                    // attempts four and five use the new domain.
                    if (retryNr == 3)
                    {
                        logger.LogWarning(a.vk.겝걛(), timespan.TotalSeconds);
                        await domainManager.SwitchDomain();
                    }
                    else
                    {
                        logger.LogWarning(a.vk.겝겠(), timespan.Seconds);
                    }
                });

        var timeoutPolicy = Policy.TimeoutAsync<HttpResponseMessage>(TimeSpan.FromSeconds(10), Timeout.TimeoutStrategy.Pessimistic);

        // Retry is outermost, so each attempt gets its own timeout: at worst five attempts of 10
        // seconds plus 4 seconds of waits.
        return Policy.WrapAsync(retryPolicy, timeoutPolicy);
    }

    public static IAsyncPolicy CreateInfiniteRetryPolicyForExchangeException(TimeSpan maxWait, Action<Exception, int, TimeSpan> onRetry)
    {
        return Policy.Handle<ExchangeException>()
            .WaitAndRetryForeverAsync(retryAttempt =>
            {
                // The delay doubles with each attempt: 2, 4 and 8 seconds. With a maxWait of 10
                // seconds, attempt 4 (16 seconds) and every later attempt wait 10 seconds.
                var jitter = Math.Pow(2, retryAttempt);
                return jitter > maxWait.TotalSeconds
                    ? maxWait
                    : TimeSpan.FromSeconds(jitter);
            }, onRetry);
    }
}
