// Stand-in for Mexc.Net (not served here): the MEXC models the project reads. The stand-in clients fill them from the stand-in
// exchange; a value the stand-in exchange does not keep stays null. Futures quantities are contracts.
using Mexc.Net.Enums;

namespace Mexc.Net.Objects.Models
{
    public class MexcCancelRequest
    {
        public string Symbol { get; set; } = string.Empty;
        public long OrderId { get; set; }
    }

    public class MexcRiskLimit
    {
        public string Symbol { get; set; } = string.Empty;
        public PositionSide PositionType { get; set; }
        public int Leverage { get; set; }
    }
}

namespace Mexc.Net.Objects.Models.Spot
{
    public class MexcExchangeInfo
    {
        public MexcSymbol[] Symbols { get; set; } = [];
    }

    public class MexcSymbol
    {
        public string Name { get; set; } = string.Empty;
        public string BaseAsset { get; set; } = string.Empty;
        public string QuoteAsset { get; set; } = string.Empty;
        public SymbolStatus Status { get; set; }
        public int BaseAssetPrecision { get; set; }
        public int QuoteAssetPrecision { get; set; }
        public decimal QuoteQuantityPrecisionMarket { get; set; }
    }

    public class MexcTicker
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal LastPrice { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal Volume { get; set; }
        public decimal QuoteVolume { get; set; }
        public decimal PriceChange { get; set; }
        public decimal PriceChangePercentage { get; set; }
    }

    public class MexcKline
    {
        public DateTime OpenTime { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ClosePrice { get; set; }
        public decimal Volume { get; set; }
        public decimal QuoteVolume { get; set; }
    }

    public class MexcStreamKline
    {
        public string Symbol { get; set; } = string.Empty;
        public KlineInterval Interval { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ClosePrice { get; set; }
        public decimal Volume { get; set; }
        public decimal QuoteVolume { get; set; }
    }

    public class MexcAggregatedTrade
    {
        public long Id { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public bool IsBuyerMaker { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class MexcStreamTrade
    {
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public OrderSide Side { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class MexcAccountInfo
    {
        public MexcAccountBalance[] Balances { get; set; } = [];
    }

    public class MexcAccountBalance
    {
        public string Asset { get; set; } = string.Empty;
        public decimal Available { get; set; }
        public decimal Locked { get; set; }
        public decimal Total { get; set; }
    }

    public class MexcAccountUpdate
    {
        public string Asset { get; set; } = string.Empty;
        public decimal Free { get; set; }
        public decimal Frozen { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class MexcOrder
    {
        public string OrderId { get; set; } = string.Empty;
        public string? ClientOrderId { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public OrderType OrderType { get; set; }
        public OrderStatus Status { get; set; }
        public decimal Price { get; set; }
        public decimal? StopPrice { get; set; }
        public decimal Quantity { get; set; }
        public decimal QuantityFilled { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class MexcUserOrderUpdate
    {
        public string? OrderId { get; set; }
        public string? ClientOrderId { get; set; }
        public OrderSide Side { get; set; }
        public OrderType OrderType { get; set; }
        public OrderStatus Status { get; set; }
        public decimal Price { get; set; }
        public decimal? AveragePrice { get; set; }
        public decimal Quantity { get; set; }
        public decimal QuantityRemaining { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class MexcUserTrade
    {
        public string TradeId { get; set; } = string.Empty;
        public string OrderId { get; set; } = string.Empty;
        public string Symbol { get; set; } = string.Empty;
        public bool IsBuyer { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public decimal Fee { get; set; }
        public string? FeeAsset { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class MexcUserTradeUpdate
    {
        public string TradeId { get; set; } = string.Empty;
        public string OrderId { get; set; } = string.Empty;
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public decimal Fee { get; set; }
        public string? FeeAsset { get; set; }
        public DateTime Timestamp { get; set; }
    }
}

namespace Mexc.Net.Objects.Models.Futures
{
    public class MexcContract
    {
        public string Symbol { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string BaseAsset { get; set; } = string.Empty;
        public string QuoteAsset { get; set; } = string.Empty;
        public decimal ContractSize { get; set; }
        public decimal MinQuantity { get; set; }
        public decimal MaxQuantity { get; set; }
        public decimal PriceScale { get; set; }
        public decimal PriceUnit { get; set; }
        public decimal QuantityScale { get; set; }
        public int MaxLeverage { get; set; }
        public ContractStatus ContractStatus { get; set; }
    }

    public class MexcFuturesTicker
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal LastPrice { get; set; }
        public decimal? FairPrice { get; set; }
        public decimal? IndexPrice { get; set; }
        /// <summary>24 hour volume in contracts.</summary>
        public decimal Volume24 { get; set; }
        public decimal Volume24h { get; set; }
        public decimal Amount24 { get; set; }
        public decimal RiseFallRate { get; set; }
        public decimal ChangePercentage { get; set; }
        /// <summary>The funding rate fed for the contract (0 when none was).</summary>
        public decimal FundingRate { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class MexcFuturesTickerUpdate
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal LastPrice { get; set; }
        public decimal MarkPrice { get; set; }
        public decimal? IndexPrice { get; set; }
        public decimal Volume24h { get; set; }
        public decimal ChangePercentage { get; set; }
        public decimal FundingRate { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class MexcFuturesKline
    {
        public DateTime OpenTime { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ClosePrice { get; set; }
        public decimal Volume { get; set; }
        public decimal QuoteVolume { get; set; }
    }

    public class MexcFuturesStreamKline : MexcFuturesKline
    {
        public string Symbol { get; set; } = string.Empty;
        public FuturesKlineInterval Interval { get; set; }
    }

    public class MexcFuturesTrade
    {
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public OrderSide Side { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class MexcFundingRate
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal FundingRate { get; set; }
        public DateTime? NextSettleTime { get; set; }
    }

    public class MexcIndexPrice
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal? IndexPrice { get; set; }
    }

    public class MexcFuturesBalance
    {
        public string Asset { get; set; } = string.Empty;
        public decimal AvailableBalance { get; set; }
        public decimal FrozenBalance { get; set; }
        public decimal PositionMargin { get; set; }
        public decimal Equity { get; set; }
        public decimal UnrealizedPnl { get; set; }
    }

    public class MexcFuturesBalanceUpdate
    {
        public string Asset { get; set; } = string.Empty;
        public decimal AvailableBalance { get; set; }
        public decimal FrozenBalance { get; set; }
        public decimal PositionMargin { get; set; }
    }

    public class MexcLeverage
    {
        public string Symbol { get; set; } = string.Empty;
        public PositionSide PositionType { get; set; }
        public int? Leverage { get; set; }
        public MarginType MarginType { get; set; }
    }

    public class MexcFuturesOrderResult
    {
        public long OrderId { get; set; }
        public string? ClientOrderId { get; set; }
    }

    public class MexcFuturesOrder
    {
        public long OrderId { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public FuturesOrderSide OrderSide { get; set; }
        public FuturesOrderType OrderType { get; set; }
        public FuturesOrderStatus Status { get; set; }
        public decimal? Price { get; set; }
        public decimal Quantity { get; set; }
        public decimal QuantityFilled { get; set; }
        public decimal? AveragePrice { get; set; }
        public decimal? TakeProfitPrice { get; set; }
        public decimal? StopLossPrice { get; set; }
        public bool ReduceOnly { get; set; }
        public decimal? TotalFee { get; set; }
        public string? FeeAsset { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    /// <summary>A plan (trigger) order.</summary>
    public class MexcFuturesTriggerOrder
    {
        public long Id { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public FuturesOrderSide Side { get; set; }
        public decimal Quantity { get; set; }
        /// <summary>0 for a market order.</summary>
        public decimal Price { get; set; }
        public decimal TriggerPrice { get; set; }
        public TriggerType TriggerType { get; set; }
        public TpSlStatus Status { get; set; }
        public DateTime CreateTime { get; set; }
    }

    /// <summary>A plan or trailing order in the account's updates.</summary>
    public class MexcStopOrder
    {
        public long Id { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public FuturesOrderSide Side { get; set; }
        public decimal Quantity { get; set; }
        public decimal? Price { get; set; }
        public decimal? TriggerPrice { get; set; }
        public decimal? TakeProfitPrice { get; set; }
        public decimal? StopLossPrice { get; set; }
        public bool ReduceOnly { get; set; }
        public TpSlStatus Status { get; set; }
        public bool IsFinished { get; set; }
    }

    /// <summary>The take profit and/or stop loss of a position.</summary>
    public class MexcTpSlOrder
    {
        public long Id { get; set; }
        public long PositionId { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public PositionSide PositionSide { get; set; }
        public decimal? TakeProfitPrice { get; set; }
        public decimal? StopLossPrice { get; set; }
        public decimal? Quantity { get; set; }
        public TpSlStatus Status { get; set; }
        public bool IsFinished { get; set; }
    }

    public class MexcPosition
    {
        public long PositionId { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public PositionSide PositionSide { get; set; }
        public PositionStatus Status { get; set; }
        public MarginType MarginType { get; set; }
        /// <summary>Contracts held (positive; the side says which way).</summary>
        public decimal PositionSize { get; set; }
        public decimal HoldAveragePrice { get; set; }
        public decimal LiquidationPrice { get; set; }
        public decimal Leverage { get; set; }
        public decimal? Pnl { get; set; }
        public decimal RealisedPnl { get; set; }
        public decimal? Fee { get; set; }
        public decimal? TotalFee { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
