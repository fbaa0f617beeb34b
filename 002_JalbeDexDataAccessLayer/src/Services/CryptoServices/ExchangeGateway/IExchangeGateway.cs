/*
 * Wraps an exchange's REST and socket clients. REST calls run through a retry wrapper, and socket
 * subscriptions are supervised and later stopped together by their shared Guid.
 */
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;

public interface IExchangeGateway<TRestClient, TSocketClient>
{
    /// <summary>
    /// isSuccess and failureReason let callers judge results of any type T.
    /// </summary>
    Task<T> CallWithRetryAsync<T>(
        Func<TRestClient, CancellationToken, Task<T>> call,
        CancellationToken ct = default,
        Action<string, Exception?>? log = null,
        Func<T, bool>? isSuccess = null,
        Func<T, string>? failureReason = null);

    Task SuperviseSubscriptionAsync(
        Func<TSocketClient, Task<CallResult<UpdateSubscription>>> call,
        Guid guid,
        Action<string, Exception?>? log = null);

    Task StopSubscriptionsAsync(Guid guid);
}
