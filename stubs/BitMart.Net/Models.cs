// Stand-in for BitMart.Net (not served here): the BitMart market data models the project reads, filled by the clients from the
// stand-in exchange.
using BitMart.Net.Enums;

namespace BitMart.Net.Objects.Models
{
    public class BitMartSymbol
    {
        public string Symbol { get; set; } = string.Empty;
        public string BaseAsset { get; set; } = string.Empty;
        public string QuoteAsset { get; set; } = string.Empty;
        public SymbolStatus? TradeStatus { get; set; }
        public decimal? BaseMinQuantity { get; set; }
        public decimal? MinBuyQuantity { get; set; }
        public decimal? QuoteIncrement { get; set; }
        public int? PriceMaxPrecision { get; set; }
    }

    public class BitMartContract
    {
        public string Symbol { get; set; } = string.Empty;
        public string BaseAsset { get; set; } = string.Empty;
        public string QuoteAsset { get; set; } = string.Empty;
        public ContractType ProductType { get; set; }
        public ContractStatus Status { get; set; }
        public decimal MinQuantity { get; set; }
        public decimal MaxQuantity { get; set; }
        /// <summary>Quantity step of the contract.</summary>
        public decimal QuantityPrecision { get; set; }
        /// <summary>Price step of the contract.</summary>
        public decimal PricePrecision { get; set; }
        /// <summary>Size of one contract.</summary>
        public decimal ContractQuantity { get; set; }
    }

    public class BitMartKline
    {
        public DateTime OpenTime { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ClosePrice { get; set; }
        public decimal Volume { get; set; }
        public decimal? QuoteVolume { get; set; }
    }

    /// <summary>A spot kline stream update: the symbol and its current candle.</summary>
    public class BitMartKlineUpdate
    {
        public string Symbol { get; set; } = string.Empty;
        public BitMartKline Kline { get; set; } = new();
    }

    public class BitMartFuturesKline
    {
        public DateTime? Timestamp { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ClosePrice { get; set; }
        public decimal Volume { get; set; }
    }

    /// <summary>A futures kline stream update: the symbol and its candles.</summary>
    public class BitMartFuturesKlineUpdate
    {
        public string Symbol { get; set; } = string.Empty;
        public BitMartFuturesKline[]? Klines { get; set; }
    }

    public class BitMartTrade
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public OrderSide Side { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class BitMartFuturesTrade
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public bool IsBuyerMaker { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class BitMartTradeUpdate
    {
        public string Symbol { get; set; } = string.Empty;
        public string TradeId { get; set; } = string.Empty;
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public OrderSide Side { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class BitMartFuturesTradeUpdate
    {
        public string Symbol { get; set; } = string.Empty;
        public long TradeId { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public bool BuyerIsMaker { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
