// Stand-in exchange (part of the CryptoExchange.Net stand-in; no exchange can be reached from here): wraps what a stand-in market
// answered into the call results the exchange stand-ins return, so every client call looks like a finished web request.
using System.Net;
using System.Net.Http;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;

namespace CryptoExchange.Net.StandIn
{
    public static class StandInCall
    {
        /// <summary>A successful REST answer carrying <paramref name="data"/>.</summary>
        public static Task<WebCallResult<T>> Ok<T>(StandInMarket market, string path, T data, HttpMethod? method = null)
            => Task.FromResult(Result(market, path, method, data, null));

        /// <summary>A REST answer from a stand-in market call: its data mapped when it succeeded, its error otherwise.</summary>
        public static Task<WebCallResult<T>> From<TIn, T>(StandInMarket market, string path, CallResult<TIn> result, Func<TIn, T> map, HttpMethod? method = null)
            => Task.FromResult(result.Success ? Result(market, path, method ?? HttpMethod.Post, map(result.Data), null)
                : Result<T>(market, path, method ?? HttpMethod.Post, default!, result.Error));

        /// <summary>A failed REST answer.</summary>
        public static Task<WebCallResult<T>> Fail<T>(StandInMarket market, string path, Error error, HttpMethod? method = null)
            => Task.FromResult(Result<T>(market, path, method, default!, error));

        /// <summary>The answer of a subscribe call.</summary>
        public static Task<CallResult<UpdateSubscription>> Subscribed(UpdateSubscription subscription)
            => Task.FromResult(new CallResult<UpdateSubscription>(subscription));

        private static WebCallResult<T> Result<T>(StandInMarket market, string path, HttpMethod? method, T data, Error? error)
            => new(error == null ? HttpStatusCode.OK : HttpStatusCode.BadRequest, new Version(1, 1), [], TimeSpan.Zero, null, null, null,
                $"standin://{market.Exchange}/{market.Name}/{path.TrimStart('/')}", null, method ?? HttpMethod.Get, [], ResultDataSource.Server, data, error);
    }
}
