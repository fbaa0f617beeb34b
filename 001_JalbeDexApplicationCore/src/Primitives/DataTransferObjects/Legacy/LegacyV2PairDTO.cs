using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy
{
    /// <summary>
    /// Stored exchange, market type and cryptocurrency pair symbol.
    /// </summary>
    public class LegacyV2PairDTO
    {
        /// <summary>
        /// Gets or sets the PairSymbol.
        /// </summary>
        [JsonPropertyName("pair_symbol")]
        public string PairSymbol { get; set; }

        /// <summary>
        /// Gets or sets the MarketType.
        /// </summary>
        [JsonPropertyName("market_type")]
        public MarketType MarketType { get; set; }

        /// <summary>
        /// Gets or sets the ExchangeType.
        /// </summary>
        [JsonPropertyName("exchange_type")]
        public CommonExchangeType ExchangeType { get; set; }
    }
}
