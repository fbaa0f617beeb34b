/*
 * Identifies a level trigger by currency pair, timestamp and price in a readonly record struct
 * whose generated value equality and hashing let it serve as a dictionary or set key.
 */
using System;

#nullable disable

namespace JalbeDex.ApplicationCore.Primitives.Records
{
    public readonly record struct LevelTriggerKey : IEquatable<LevelTriggerKey>
    {
        public LevelTriggerKey(CurrencyPairKey CurrencyPair, DateTime TimeStamp, decimal Price)
        {
            this.CurrencyPair = CurrencyPair;
            this.TimeStamp = TimeStamp;
            this.Price = Price;
        }

        public CurrencyPairKey CurrencyPair { get; init; }
        public DateTime TimeStamp { get; init; }
        /// <summary>
        /// Decimal equality ignores trailing zeros, so 1.50m and 1.5m give equal keys; DateTime
        /// equality compares ticks only, ignoring Kind.
        /// </summary>
        public decimal Price { get; init; }

        public void Deconstruct(out CurrencyPairKey CurrencyPair, out DateTime TimeStamp, out decimal Price)
        {
            CurrencyPair = this.CurrencyPair;
            TimeStamp = this.TimeStamp;
            Price = this.Price;
        }
    }
}
