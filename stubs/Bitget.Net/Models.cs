// Stand-in for Bitget.Net (not served here): the Bitget V2 models the project reads. The stand-in clients fill them from the stand-in
// exchange; a value the stand-in exchange does not keep stays null.
using Bitget.Net.Enums;
using Bitget.Net.Enums.V2;

namespace Bitget.Net.Objects.Models.V2
{
    public class BitgetOrderId
    {
        public string OrderId { get; set; } = string.Empty;
        public string? ClientOrderId { get; set; }
    }

    public class BitgetCancelOrderRequest
    {
        public string? OrderId { get; set; }
        public string? ClientOrderId { get; set; }
    }

    public class BitgetSymbol
    {
        public string Symbol { get; set; } = string.Empty;
        public string BaseAsset { get; set; } = string.Empty;
        public string QuoteAsset { get; set; } = string.Empty;
        public SymbolStatus Status { get; set; }
        public decimal MinOrderQuantity { get; set; }
        public decimal MaxOrderQuantity { get; set; }
        public decimal MinOrderValue { get; set; }
        public int? PricePrecision { get; set; }
        public int? QuantityPrecision { get; set; }
        public int? QuoteQuantityPrecision { get; set; }
    }

    public class BitgetContract
    {
        public string Symbol { get; set; } = string.Empty;
        public string BaseAsset { get; set; } = string.Empty;
        public string QuoteAsset { get; set; } = string.Empty;
        public FuturesSymbolStatus Status { get; set; }
        public ContractType ContractType { get; set; }
        public decimal MinOrderQuantity { get; set; }
        public decimal MinTradeValue { get; set; }
        public int? PriceDecimals { get; set; }
        public decimal PriceStep { get; set; }
        public int QuantityDecimals { get; set; }
        public decimal SizeMultiplier { get; set; }
        public decimal? MaxLeverage { get; set; }
    }

    public class BitgetTicker
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal LastPrice { get; set; }
        public decimal OpenUtcPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal Volume { get; set; }
        public decimal QuoteVolume { get; set; }
        public decimal? ChangePercentage24H { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class BitgetFuturesTicker : BitgetTicker
    {
        public decimal? MarkPrice { get; set; }
        public decimal? IndexPrice { get; set; }
        public decimal? FundingRate { get; set; }
        public DateTime? NextFundingTime { get; set; }
    }

    public class BitgetTickerUpdate
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal LastPrice { get; set; }
        public decimal BaseVolume { get; set; }
        public decimal QuoteVolume { get; set; }
        public decimal ChangePercentage { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class BitgetFuturesTickerUpdate
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal LastPrice { get; set; }
        public decimal? MarkPrice { get; set; }
        public decimal? IndexPrice { get; set; }
        public decimal BaseVolume { get; set; }
        public decimal ChangePercentage { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class BitgetKline
    {
        public DateTime OpenTime { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ClosePrice { get; set; }
        public decimal Volume { get; set; }
        public decimal QuoteVolume { get; set; }
    }

    public class BitgetFuturesKline : BitgetKline
    {
    }

    public class BitgetKlineUpdate : BitgetKline
    {
    }

    public class BitgetTrade
    {
        public string TradeId { get; set; } = string.Empty;
        public string Symbol { get; set; } = string.Empty;
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public BitgetOrderSide Side { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class BitgetTradeUpdate
    {
        public string TradeId { get; set; } = string.Empty;
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public OrderSide Side { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class BitgetOpenInterest
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal Quantity { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class BitgetAccountInfo
    {
        public string UserId { get; set; } = string.Empty;
    }

    public class BitgetBalance
    {
        public string Asset { get; set; } = string.Empty;
        public decimal Available { get; set; }
        public decimal Frozen { get; set; }
        public decimal Locked { get; set; }
    }

    public class BitgetFuturesBalance
    {
        public string MarginAsset { get; set; } = string.Empty;
        public decimal Available { get; set; }
        public decimal Locked { get; set; }
        public decimal Equity { get; set; }
        public decimal UnrealizedProfitAndLoss { get; set; }
        public decimal? CrossMarginLeverage { get; set; }
    }

    public class BitgetBalanceUpdate
    {
        public string Asset { get; set; } = string.Empty;
        public decimal Available { get; set; }
        public decimal? Frozen { get; set; }
        public decimal? Locked { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    public class BitgetFuturesBalanceUpdate
    {
        public string MarginAsset { get; set; } = string.Empty;
        public decimal Available { get; set; }
        public decimal Frozen { get; set; }
        public decimal UnrealizedPnl { get; set; }
    }

    public class BitgetFee
    {
        public string? FeeAsset { get; set; }
        public decimal Fee { get; set; }
        public decimal TotalFee { get; set; }
    }

    public class BitgetUserTrade
    {
        public string TradeId { get; set; } = string.Empty;
        public string OrderId { get; set; } = string.Empty;
        public string Symbol { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public BitgetFee Fees { get; set; } = new();
        public DateTime CreateTime { get; set; }
    }

    public class BitgetOrder
    {
        public string OrderId { get; set; } = string.Empty;
        public string? ClientOrderId { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public OrderType OrderType { get; set; }
        public OrderStatus Status { get; set; }
        public decimal? Price { get; set; }
        public decimal? AveragePrice { get; set; }
        public decimal? TriggerPrice { get; set; }
        public decimal Quantity { get; set; }
        public decimal QuantityFilled { get; set; }
        public DateTime CreateTime { get; set; }
    }

    public class BitgetFuturesOrder
    {
        public string OrderId { get; set; } = string.Empty;
        public string? ClientOrderId { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public OrderType OrderType { get; set; }
        public OrderStatus Status { get; set; }
        public decimal? Price { get; set; }
        public decimal? AveragePrice { get; set; }
        public decimal? TakeProfitPrice { get; set; }
        public decimal? StopLossPrice { get; set; }
        public decimal Quantity { get; set; }
        public decimal QuantityFilled { get; set; }
        public bool ReduceOnly { get; set; }
        public DateTime CreateTime { get; set; }
    }

    public class BitgetFuturesOrders
    {
        public BitgetFuturesOrder[]? Orders { get; set; }
    }

    public class BitgetFuturesTriggerOrder
    {
        public string OrderId { get; set; } = string.Empty;
        public string Symbol { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public OrderType OrderType { get; set; }
        public TriggerOrderPlanType? PlanType { get; set; }
        public TriggerOrderStatus? Status { get; set; }
        public decimal Quantity { get; set; }
        public decimal? Price { get; set; }
        public decimal? AveragePrice { get; set; }
        public decimal? TriggerPrice { get; set; }
        public decimal? TakeProfitPrice { get; set; }
        public decimal? StopLossPrice { get; set; }
        public DateTime CreateTime { get; set; }
    }

    public class BitgetFuturesTriggerOrders
    {
        public BitgetFuturesTriggerOrder[]? Orders { get; set; }
    }

    public class BitgetOrderUpdate
    {
        public string OrderId { get; set; } = string.Empty;
        public string Symbol { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public OrderType OrderType { get; set; }
        public OrderStatus Status { get; set; }
        public decimal? Price { get; set; }
        public decimal? AveragePrice { get; set; }
        public decimal? OrderQuantity { get; set; }
        public decimal? QuantityFilled { get; set; }
        public BitgetFee[] Fees { get; set; } = [];
        public DateTime UpdateTime { get; set; }
    }

    public class BitgetFuturesOrderUpdate
    {
        public string OrderId { get; set; } = string.Empty;
        public string Symbol { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public OrderType OrderType { get; set; }
        public OrderStatus Status { get; set; }
        public decimal? Price { get; set; }
        public decimal? AveragePrice { get; set; }
        public decimal Quantity { get; set; }
        public decimal QuantityFilled { get; set; }
        public bool ReduceOnly { get; set; }
        public BitgetFee[] Fees { get; set; } = [];
        public DateTime UpdateTime { get; set; }
    }

    public class BitgetTriggerOrderUpdate
    {
        public string OrderId { get; set; } = string.Empty;
        public string Symbol { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public OrderType OrderType { get; set; }
        public TriggerOrderStatus? Status { get; set; }
        public decimal TriggerPrice { get; set; }
        public decimal? Price { get; set; }
        /// <summary>Quantity asked for; 0 when the order is sized otherwise (see ActualQuantity).</summary>
        public decimal Quantity { get; set; }
        public decimal ActualQuantity { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    public class BitgetFuturesTriggerOrderUpdate
    {
        public string OrderId { get; set; } = string.Empty;
        public string Symbol { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public OrderType OrderType { get; set; }
        public UpdatePlanType? PlanType { get; set; }
        public TriggerOrderStatus? Status { get; set; }
        public decimal? TriggerPrice { get; set; }
        public decimal? Price { get; set; }
        public decimal? TakeProfitPrice { get; set; }
        public decimal? TakeProfitTriggerPrice { get; set; }
        public decimal? StopLossPrice { get; set; }
        public decimal? StopLossTriggerPrice { get; set; }
        public decimal Quantity { get; set; }
        public decimal ActualQuantity { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    public class BitgetPosition
    {
        public string Symbol { get; set; } = string.Empty;
        public string MarginAsset { get; set; } = string.Empty;
        public PositionSide PositionSide { get; set; }
        public MarginMode MarginMode { get; set; }
        /// <summary>Size of the position (always positive; the side says which way).</summary>
        public decimal Total { get; set; }
        public decimal AverageOpenPrice { get; set; }
        public decimal MarkPrice { get; set; }
        public decimal LiquidationPrice { get; set; }
        public decimal UnrealizedProfitAndLoss { get; set; }
        public decimal Leverage { get; set; }
        public decimal? TotalFee { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    public class BitgetPositionUpdate : BitgetPosition
    {
        public decimal RealizedProfitAndLoss { get; set; }
        public decimal? BreakEvenPrice { get; set; }
    }

    public class BitgetPositionHistoryUpdate
    {
        public string Symbol { get; set; } = string.Empty;
        public PositionSide Side { get; set; }
        public decimal ProfitAndLoss { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
