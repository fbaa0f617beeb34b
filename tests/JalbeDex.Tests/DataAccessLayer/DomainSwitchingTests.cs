using System.Net;
using CryptoExchange.Net.Objects;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.DataAccessLayer.HttpUtilities;
using JalbeDex.DataAccessLayer.Services.ServerQueryServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Xunit;

namespace JalbeDex.Tests.DataAccessLayer;

public class DomainSwitchingTests
{
    [Fact]
    public async Task Failing_requests_are_retried_and_the_domain_switched_before_the_last_try()
    {
        var domainLogger = new RecordingLogger<DomainManager>();
        var domainManager = new DomainManager(domainLogger);
        var provider = new ServiceCollection()
            .AddSingleton(domainManager)
            .AddSingleton<ILogger<DomainManager>>(domainLogger)
            .BuildServiceProvider();
        var pipeline = ResilienceManager.CreateDomainChangePipeline(provider);
        var attempts = 0;

        var response = await pipeline.ExecuteAsync(() =>
        {
            attempts++;
            // Four failures and then success. The pipeline must allow at least five tries and
            // switch the domain exactly once before the last one.
            if (attempts < 5)
                throw new HttpRequestException("down");
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK));
        });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(5, attempts);
        Assert.Single(domainLogger.Entries, e => e.Message.StartsWith("Domain switched"));
    }

    [Fact]
    public async Task Requests_are_sent_to_the_current_domain_keeping_path_and_query()
    {
        var inner = new RecordingHandler(HttpStatusCode.OK, "");
        var client = new HttpClient(new DomainSwitchHandler(new DomainManager(new RecordingLogger<DomainManager>())) { InnerHandler = inner });

        await client.GetAsync("http://elsewhere.example/ps/Accounts/GetCurrentUserProfile?x=1");

        // Only scheme, host and port are replaced by the current domain, here loopback port 5080.
        // Path and query pass through unchanged.
        Assert.Equal("http://127.0.0.1:5080/ps/Accounts/GetCurrentUserProfile?x=1", inner.Requests.Single().RequestUri!.ToString());
    }

    [Fact]
    public async Task Exchange_errors_are_retried_without_end_also_past_forty_tries()
    {
        var retries = 0;
        var attempts = 0;

        // A zero delay keeps 64 retries from slowing the test. The callback counts each retry.
        await ResilienceManager.CreateInfiniteRetryPolicyForExchangeException(TimeSpan.Zero, (_, _, _) => retries++).ExecuteAsync(() =>
        {
            if (++attempts <= 64)
                ExchangeException.ThrowWithError(new WebError("down"));
            return Task.CompletedTask;
        });

        // Every one of the 64 failures was retried, well past forty, so the policy has no retry
        // limit.
        Assert.Equal(64, retries);
    }
}
