// Stand-in for BloFin.Net (not served here): the BloFin models the project reads or builds, filled by the clients from the stand-in
// exchange.
using BloFin.Net.Enums;

namespace BloFin.Net.Objects.Models
{
    public class BloFinSymbol
    {
        public string Symbol { get; set; } = string.Empty;
        public string BaseAsset { get; set; } = string.Empty;
        public string QuoteAsset { get; set; } = string.Empty;
        public ContractType ContractType { get; set; }
        public decimal ContractSize { get; set; }
        public decimal LotSize { get; set; }
        public decimal MinQuantity { get; set; }
        public decimal MaxLimitQuantity { get; set; }
        public decimal TickSize { get; set; }
        public int MaxLeverage { get; set; }
        public SymbolStatus Status { get; set; }
    }

    public class BloFinKline
    {
        public DateTime OpenTime { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ClosePrice { get; set; }
        public decimal Volume { get; set; }
        public decimal QuoteVolume { get; set; }
    }

    public class BloFinTrade
    {
        public string TradeId { get; set; } = string.Empty;
        public string Symbol { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class BloFinFuturesBalance
    {
        public string Asset { get; set; } = string.Empty;
        public decimal Balance { get; set; }
        public decimal Available { get; set; }
        public decimal? UnrealizedPnl { get; set; }
    }

    public class BloFinFuturesBalances
    {
        public decimal TotalEquity { get; set; }
        public BloFinFuturesBalance[]? Details { get; set; }
    }

    public class BloFinApiKeyInfo
    {
        public string ApiKey { get; set; } = string.Empty;
        public string? ReferralCode { get; set; }
    }

    public class BloFinLeverage
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal Leverage { get; set; }
        public MarginMode MarginMode { get; set; }
    }

    public class BloFinPosition
    {
        public string Symbol { get; set; } = string.Empty;
        public PositionSide PositionSide { get; set; }
        public decimal PositionSize { get; set; }
        public decimal AveragePrice { get; set; }
        public decimal MarkPrice { get; set; }
        public decimal? LiquidationPrice { get; set; }
        public decimal UnrealizedPnl { get; set; }
        public decimal Leverage { get; set; }
        public MarginMode MarginMode { get; set; }
    }

    public class BloFinOrder
    {
        public string OrderId { get; set; } = string.Empty;
        public string? ClientOrderId { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public OrderType OrderType { get; set; }
        public OrderStatus Status { get; set; }
        public PositionSide PositionSide { get; set; }
        public MarginMode MarginMode { get; set; }
        public decimal? Price { get; set; }
        public decimal? AveragePrice { get; set; }
        public decimal Quantity { get; set; }
        public decimal QuantityFilled { get; set; }
        public decimal Fee { get; set; }
        public bool ReduceOnly { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime? UpdateTime { get; set; }
    }

    public class BloFinTpSlOrder
    {
        public string OrderId { get; set; } = string.Empty;
        public string Symbol { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public PositionSide PositionSide { get; set; }
        public TpSlOrderStatus Status { get; set; }
        public decimal? Quantity { get; set; }
        public bool ReduceOnly { get; set; }
        public decimal? TpTriggerPrice { get; set; }
        public decimal? TpOrderPrice { get; set; }
        public decimal? SlTriggerPrice { get; set; }
        public decimal? SlOrderPrice { get; set; }
    }

    public class BloFinAlgoOrder
    {
        public string OrderId { get; set; } = string.Empty;
        public string Symbol { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public TpSlOrderStatus Status { get; set; }
        public decimal Quantity { get; set; }
        public decimal? TriggerPrice { get; set; }
        public decimal? OrderPrice { get; set; }
    }

    /// <summary>A trigger or TP/SL order change on the socket (one of the two ids is set).</summary>
    public class BloFinAlgoOrderUpdate
    {
        public string? AlgoOrderId { get; set; }
        public string? TpslOrderId { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public TpSlOrderStatus Status { get; set; }
        public decimal Quantity { get; set; }
        public bool ReduceOnly { get; set; }
        public string? TriggerPrice { get; set; }
        public decimal? TpTriggerPrice { get; set; }
        public decimal? SlTriggerPrice { get; set; }
    }

    public class BloFinOrderId
    {
        public string OrderId { get; set; } = string.Empty;
        public string? ClientOrderId { get; set; }
    }

    public class BloFinTpSlOrderId
    {
        public string TpSlId { get; set; } = string.Empty;
    }

    public class BloFinAlgoOrderId
    {
        public string AlgoId { get; set; } = string.Empty;
    }

    public class BloFinCancelRequest
    {
        public string Symbol { get; set; } = string.Empty;
        public string OrderId { get; set; } = string.Empty;
    }

    public class BloFinCancelTpSlRequest
    {
        public string Symbol { get; set; } = string.Empty;
        public string OrderId { get; set; } = string.Empty;
    }
}
