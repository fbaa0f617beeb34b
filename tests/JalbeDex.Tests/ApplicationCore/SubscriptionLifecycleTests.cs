using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CryptoExchange.Net.Objects.Sockets;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using Xunit;

namespace JalbeDex.Tests.ApplicationCore;

public class SubscriptionLifecycleTests
{
    [Fact]
    public async Task A_dropped_connection_resubscribes_with_the_first_parameter_but_an_own_stop_does_not()
    {
        var subscribedWith = new List<string>();
        var subscriptions = new List<UpdateSubscription>();
        var lifecycle = new SubscriptionLifecycle<string>(
            (parameter, _) =>
            {
                subscribedWith.Add(parameter);
                var subscription = new UpdateSubscription(() => { });
                subscriptions.Add(subscription);
                return Task.FromResult(new RenewableSubscription(subscription));
            },
            (_, _) => Task.CompletedTask);

        await lifecycle.StartAsync("BTCUSDT");
        // Closing the subscription from outside acts as a dropped connection and makes the
        // lifecycle subscribe again with "BTCUSDT".
        await subscriptions[0].CloseAsync();

        Assert.Equal(["BTCUSDT", "BTCUSDT"], subscribedWith);

        // Stopping by our own choice closes the current subscription without a further subscribe.
        await lifecycle.StopAsync();
        Assert.Equal(2, subscribedWith.Count);
    }

    [Fact]
    public async Task A_resubscribe_that_keeps_failing_reports_to_the_failure_callback()
    {
        var calls = 0;
        Exception? reported = null;
        UpdateSubscription? first = null;
        var lifecycle = new SubscriptionLifecycle<string>(
            (_, _) =>
            {
                if (++calls > 1)
                    throw new InvalidOperationException("down");
                first = new UpdateSubscription(() => { });
                return Task.FromResult(new RenewableSubscription(first));
            },
            (_, _) => Task.CompletedTask,
            ex => reported = ex);

        await lifecycle.StartAsync("ETHUSDT");
        // Every subscribe after the first throws, so this close starts the resubscribe attempts
        // that keep failing.
        await first!.CloseAsync();

        // 1 start plus 5 resubscribe attempts gives 6 calls; the last exception then goes to the
        // failure callback.
        Assert.Equal(6, calls);
        Assert.IsType<InvalidOperationException>(reported);
    }
}
