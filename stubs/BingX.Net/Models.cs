// Stand-in for BingX.Net (not served here): the BingX market data models the project reads, filled by the clients from the stand-in
// exchange.
using BingX.Net.Enums;

namespace BingX.Net.Objects.Models
{
    public class BingXSymbol
    {
        public string Name { get; set; } = string.Empty;
        public SymbolStatus Status { get; set; }
        public decimal MinOrderQuantity { get; set; }
        public decimal MaxOrderQuantity { get; set; }
        public decimal StepSize { get; set; }
        public decimal TickSize { get; set; }
    }

    public class BingXContract
    {
        public string Symbol { get; set; } = string.Empty;
        public string Asset { get; set; } = string.Empty;
        public string Currency { get; set; } = string.Empty;
        public SymbolStatus Status { get; set; }
        public decimal MinOrderQuantity { get; set; }
        public int QuantityPrecision { get; set; }
        public int PricePrecision { get; set; }
        public decimal ContractSize { get; set; }
    }

    public class BingXKline
    {
        public DateTime OpenTime { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ClosePrice { get; set; }
        public decimal Volume { get; set; }
        public decimal QuoteVolume { get; set; }
    }

    /// <summary>A spot kline stream update: the symbol and its current candle.</summary>
    public class BingXKlineUpdate
    {
        public string Symbol { get; set; } = string.Empty;
        public BingXKline Kline { get; set; } = new();
    }

    public class BingXFuturesKline
    {
        public DateTime Timestamp { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ClosePrice { get; set; }
        public decimal Volume { get; set; }
    }

    public class BingXTrade
    {
        public string Id { get; set; } = string.Empty;
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public bool BuyerIsMaker { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class BingXFuturesTrade
    {
        public long TradeId { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public bool BuyerIsMaker { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class BingXTradeUpdate
    {
        public string Symbol { get; set; } = string.Empty;
        public string TradeId { get; set; } = string.Empty;
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public bool BuyerIsMaker { get; set; }
        public DateTime TradeTime { get; set; }
    }

    public class BingXFuturesTradeUpdate
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public bool BuyerIsMaker { get; set; }
        public DateTime TradeTime { get; set; }
    }

    public class BingXOpenInterest
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal OpenInterest { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
