// Stand-in exchange (part of the CryptoExchange.Net stand-in; no exchange can be reached from here): one in-memory exchange per
// exchange name ("Binance", "Bybit", ...), each with markets by name ("Spot", "UsdFutures", ...). Nothing is preset: a caller (a
// test or an example) feeds instruments, prices, books and trades into a market, and every exchange stand-in's clients answer from it.
using System.Collections.Concurrent;

namespace CryptoExchange.Net.StandIn
{
    public sealed class StandInExchange
    {
        private static readonly ConcurrentDictionary<string, StandInExchange> _exchanges = new(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, StandInMarket> _markets = new(StringComparer.OrdinalIgnoreCase);
        private long _lastId;

        private StandInExchange(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static StandInExchange Get(string name) => _exchanges.GetOrAdd(name, n => new StandInExchange(n));

        /// <summary>Forgets every exchange and all that was fed into it.</summary>
        public static void ResetAll() => _exchanges.Clear();

        /// <summary>
        /// The market of this exchange with the given name. A market named as derivatives (see <see cref="StandInMarket.IsDerivatives"/>)
        /// keeps positions; a spot market moves the base and quote balances.
        /// </summary>
        public StandInMarket Market(string name) => _markets.GetOrAdd(name, n => new StandInMarket(this, n));

        public IReadOnlyCollection<StandInMarket> Markets => _markets.Values.ToList();

        internal long NextId() => Interlocked.Increment(ref _lastId);
    }
}
