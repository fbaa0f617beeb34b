/*
 * Holds exchange, market, channel and symbol as a readonly value type for tick logging and formats
 * them into one log-line prefix.
 */
#nullable disable

using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.ApplicationCore.Primitives.Records
{
    public readonly record struct TicksLogCtx : System.IEquatable<TicksLogCtx>
    {
        public TicksLogCtx(CommonExchangeType Exchange, MarketType Market, string Channel, string Symbol)
        {
            this.Exchange = Exchange;
            this.Market = Market;
            this.Channel = Channel;
            this.Symbol = Symbol;
        }

        public CommonExchangeType Exchange { get; init; }
        public MarketType Market { get; init; }
        public string Channel { get; init; }
        public string Symbol { get; init; }

        /// <summary>
        /// Recomputed on each read: channel trades and symbol BTCUSDT give
        /// "[&lt;Exchange&gt;-&lt;Market&gt;] trades::BTCUSDT", with the enums printed by name; a
        /// null Channel or Symbol prints as empty text.
        /// </summary>
        public string Prefix => $"[{Exchange}-{Market}] {Channel}::{Symbol}";

        public void Deconstruct(out CommonExchangeType Exchange, out MarketType Market, out string Channel, out string Symbol)
        {
            Exchange = this.Exchange;
            Market = this.Market;
            Channel = this.Channel;
            Symbol = this.Symbol;
        }
    }
}
