// Stand-in for Kraken.Net (not served here): the Kraken market data models the project reads, filled by the clients from the stand-in
// exchange.
using Kraken.Net.Enums;

namespace Kraken.Net.Objects.Models
{
    public class KrakenSymbol
    {
        public string BaseAsset { get; set; } = string.Empty;
        public string QuoteAsset { get; set; } = string.Empty;
        public int LotDecimals { get; set; }
        public int PriceDecimals { get; set; }
        public decimal OrderMin { get; set; }
        public decimal? MinValue { get; set; }
        public decimal? TickSize { get; set; }
        public SymbolStatus Status { get; set; }
    }

    public class KrakenKline
    {
        public DateTime OpenTime { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ClosePrice { get; set; }
        public decimal Volume { get; set; }
        public int TradeCount { get; set; }
    }

    /// <summary>Klines of a symbol and the time to ask from next.</summary>
    public class KrakenKlinesResult
    {
        public DateTime Last { get; set; }
        public KrakenKline[] Data { get; set; } = [];
    }

    public class KrakenTrade
    {
        public long TradeId { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public OrderSide Side { get; set; }
        public DateTime Timestamp { get; set; }
    }

    /// <summary>Trades of a symbol and the time to ask from next.</summary>
    public class KrakenTradesResult
    {
        public DateTime Last { get; set; }
        public KrakenTrade[] Data { get; set; } = [];
    }
}

namespace Kraken.Net.Objects.Models.Futures
{
    public class KrakenFuturesSymbol
    {
        public string Symbol { get; set; } = string.Empty;
        public string BaseAsset { get; set; } = string.Empty;
        public string QuoteAsset { get; set; } = string.Empty;
        public SymbolType Type { get; set; }
        public DateTime? LastTradingTime { get; set; }
        public decimal? TickSize { get; set; }
        public decimal? ContractSize { get; set; }
        public decimal? ContractValueTradePrecision { get; set; }
        public bool Tradeable { get; set; }
    }

    public class KrakenFuturesKline
    {
        public DateTime Timestamp { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ClosePrice { get; set; }
        public decimal Volume { get; set; }
    }

    public class KrakenFuturesKlines
    {
        public KrakenFuturesKline[] Klines { get; set; } = [];
    }

    public class KrakenFuturesTrade
    {
        public long TradeId { get; set; }
        public decimal Price { get; set; }
        public decimal? Quantity { get; set; }
        public OrderSide Side { get; set; }
        public DateTime? Timestamp { get; set; }
    }
}

namespace Kraken.Net.Objects.Models.Socket
{
    public class KrakenTradeUpdate
    {
        public string Symbol { get; set; } = string.Empty;
        public long TradeId { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public OrderSide Side { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class KrakenKlineUpdate
    {
        public string Symbol { get; set; } = string.Empty;
        public DateTime OpenTime { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ClosePrice { get; set; }
        public decimal Volume { get; set; }
    }
}

namespace Kraken.Net.Objects.Models.Socket.Futures
{
    public class KrakenFuturesTradeUpdate
    {
        public string Symbol { get; set; } = string.Empty;
        public long TradeId { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public OrderSide Side { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
