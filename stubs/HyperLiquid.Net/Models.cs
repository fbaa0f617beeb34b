// Stand-in for HyperLiquid.Net (not served here): the HyperLiquid models the project reads, filled by the clients from the stand-in
// exchange.
using HyperLiquid.Net.Enums;

namespace HyperLiquid.Net.Objects.Models
{
    public class HyperLiquidAsset
    {
        public string Name { get; set; } = string.Empty;
        public int QuantityDecimals { get; set; }
        public bool IsCanonical { get; set; }
    }

    public class HyperLiquidSymbol
    {
        public string Name { get; set; } = string.Empty;
        public string ExchangeName { get; set; } = string.Empty;
        public bool IsCanonical { get; set; }
        public HyperLiquidAsset BaseAsset { get; set; } = new();
        public HyperLiquidAsset QuoteAsset { get; set; } = new();
    }

    public class HyperLiquidFuturesSymbol
    {
        public string Name { get; set; } = string.Empty;
        public int QuantityDecimals { get; set; }
        public int MaxLeverage { get; set; }
        public bool IsDelisted { get; set; }
    }

    public class HyperLiquidExchangeInfo
    {
        public HyperLiquidSymbol[] Symbols { get; set; } = [];
    }

    public class HyperLiquidFuturesExchangeInfo
    {
        public HyperLiquidFuturesSymbol[] Symbols { get; set; } = [];
    }

    public class HyperLiquidTicker
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal MarkPrice { get; set; }
        public decimal? MidPrice { get; set; }
        public decimal PreviousDayPrice { get; set; }
        public decimal BaseVolume { get; set; }
        public decimal NotionalVolume { get; set; }
        public decimal DayPriceChange { get; set; }
        public decimal PriceChange24H { get; set; }
        public decimal HighPrice24H { get; set; }
        public decimal LowPrice24H { get; set; }
        public decimal Volume24H { get; set; }
        public decimal UsdVolume24H { get; set; }
    }

    public class HyperLiquidFuturesTicker : HyperLiquidTicker
    {
    }

    public class HyperLiquidExchangeInfoAndTickers
    {
        public HyperLiquidExchangeInfo ExchangeInfo { get; set; } = new();
        public HyperLiquidTicker[] Tickers { get; set; } = [];
    }

    public class HyperLiquidFuturesExchangeInfoAndTickers
    {
        public HyperLiquidFuturesExchangeInfo ExchangeInfo { get; set; } = new();
        public HyperLiquidFuturesTicker[] Tickers { get; set; } = [];
    }

    public class HyperLiquidKline
    {
        public string Symbol { get; set; } = string.Empty;
        public DateTime OpenTime { get; set; }
        public DateTime CloseTime { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ClosePrice { get; set; }
        public decimal Volume { get; set; }
        public int TradeCount { get; set; }
    }

    public class HyperLiquidTrade
    {
        public long TradeId { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class HyperLiquidBalance
    {
        public string Asset { get; set; } = string.Empty;
        public decimal Total { get; set; }
        public decimal Hold { get; set; }
    }

    public class HyperLiquidBalanceUpdateData
    {
        public HyperLiquidBalance[] Balances { get; set; } = [];
    }

    /// <summary>A spot balance update: the account's balances as they stand.</summary>
    public class HyperLiquidBalanceUpdate
    {
        public HyperLiquidBalanceUpdateData? Orders { get; set; }
    }

    public class HyperLiquidLeverage
    {
        public int Value { get; set; }
        public MarginType MarginType { get; set; }
    }

    public class HyperLiquidPositionInfo
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal? PositionQuantity { get; set; }
        public decimal? AverageEntryPrice { get; set; }
        public decimal? LiquidationPrice { get; set; }
        public decimal? UnrealizedPnl { get; set; }
        public HyperLiquidLeverage? Leverage { get; set; }
    }

    public class HyperLiquidPosition
    {
        public HyperLiquidPositionInfo Position { get; set; } = new();
    }

    public class HyperLiquidMarginSummary
    {
        public decimal AccountValue { get; set; }
        public decimal TotalRawUsd { get; set; }
        public decimal TotalMarginUsed { get; set; }
    }

    public class HyperLiquidFuturesAccount
    {
        public HyperLiquidMarginSummary? MarginSummary { get; set; }
        public decimal Withdrawable { get; set; }
        public HyperLiquidPosition[] Positions { get; set; } = [];
    }

    public class HyperLiquidPositionUpdateData
    {
        public HyperLiquidMarginSummary? MarginSummary { get; set; }
        public decimal Withdrawable { get; set; }
        public HyperLiquidPosition[] AssetPositions { get; set; } = [];
    }

    /// <summary>A futures account update: margin and all open positions as they stand.</summary>
    public class HyperLiquidPositionUpdate
    {
        public string User { get; set; } = string.Empty;
        public HyperLiquidPositionUpdateData Data { get; set; } = new();
    }

    public class HyperLiquidOpenOrder
    {
        public long OrderId { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public SymbolType SymbolType { get; set; }
        public OrderSide OrderSide { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public decimal QuantityRemaining { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class HyperLiquidOrder
    {
        public long OrderId { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public SymbolType SymbolType { get; set; }
        public OrderSide OrderSide { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public decimal QuantityRemaining { get; set; }
        public DateTime Timestamp { get; set; }
        public OrderType OrderType { get; set; }
        public bool ReduceOnly { get; set; }
        public bool IsTrigger { get; set; }
        public bool IsPositionTpSl { get; set; }
        public decimal? TriggerPrice { get; set; }
    }

    public class HyperLiquidOrderStatus
    {
        public HyperLiquidOrder Order { get; set; } = new();
        public OrderStatus Status { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class HyperLiquidOrderResult
    {
        public long OrderId { get; set; }
        public OrderStatus Status { get; set; }
        public decimal? FilledQuantity { get; set; }
        public decimal? AveragePrice { get; set; }
    }

    /// <summary>One order to cancel: its symbol and id.</summary>
    public class HyperLiquidCancelRequest
    {
        public HyperLiquidCancelRequest(string symbol, long orderId)
        {
            Symbol = symbol;
            OrderId = orderId;
        }

        public string Symbol { get; set; }
        public long OrderId { get; set; }
    }
}
