// Stand-in exchange (part of the CryptoExchange.Net stand-in; no exchange can be reached from here): what an exchange stand-in
// remembers about an order beyond the stand-in order itself (e.g. Bybit's stop order type, OKX's take-profit or stop-loss side),
// keyed by exchange and order id. The tag is known while the order is being placed, so the updates the stand-in market publishes
// during placement already carry it.
using System.Collections.Concurrent;
using CryptoExchange.Net.Objects;

namespace CryptoExchange.Net.StandIn
{
    public static class StandInOrderTags
    {
        private static readonly ConcurrentDictionary<(string Exchange, long Id), object> Tags = new();

        [ThreadStatic]
        private static (string Exchange, string Symbol, object Tag)? _placing;

        /// <summary>Places an order through <paramref name="place"/> and tags it with <paramref name="tag"/>.</summary>
        public static CallResult<StandInOrder> Placing(StandInMarket market, string symbol, object tag, Func<CallResult<StandInOrder>> place)
        {
            _placing = (market.Exchange, symbol, tag);
            try
            {
                var result = place();
                if (result.Data != null)
                    Tags[(market.Exchange, result.Data.Id)] = tag;
                return result;
            }
            finally
            {
                _placing = null;
            }
        }

        /// <summary>The tag of an order (null when it was placed without one).</summary>
        public static T? Get<T>(StandInMarket market, StandInOrder order) where T : class
        {
            if (Tags.TryGetValue((market.Exchange, order.Id), out var tag))
                return tag as T;
            return _placing is { } p && string.Equals(p.Exchange, market.Exchange, StringComparison.OrdinalIgnoreCase)
                && string.Equals(p.Symbol, order.Symbol, StringComparison.OrdinalIgnoreCase) ? p.Tag as T : null;
        }
    }
}
