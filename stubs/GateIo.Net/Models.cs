// Stand-in for GateIo.Net (not served here): the Gate.io models the project reads. The stand-in clients fill them from the stand-in
// exchange; a value the stand-in exchange does not keep stays null. Perpetual quantities are contracts, negative for a sell/short.
using GateIo.Net.Enums;

namespace GateIo.Net.Objects.Models
{
    public class GateIoId
    {
        public long Id { get; set; }
    }

    public class GateIoSymbol
    {
        public string Name { get; set; } = string.Empty;
        public string BaseAsset { get; set; } = string.Empty;
        public string QuoteAsset { get; set; } = string.Empty;
        public decimal MinBaseQuantity { get; set; }
        public decimal? MaxBaseQuantity { get; set; }
        public decimal MinQuoteQuantity { get; set; }
        public int PricePrecision { get; set; }
        public int QuantityPrecision { get; set; }
        public SymbolStatus TradeStatus { get; set; }
    }

    public class GateIoPerpFuturesContract
    {
        public string Name { get; set; } = string.Empty;
        public decimal Multiplier { get; set; }
        public decimal OrderPriceStep { get; set; }
        public decimal MarkPriceStep { get; set; }
        public decimal MinOrderQuantity { get; set; }
        public decimal MaxOrderQuantity { get; set; }
        public decimal MaxLeverage { get; set; }
        public decimal? LastPrice { get; set; }
    }

    public class GateIoTicker
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal LastPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal BaseVolume { get; set; }
        public decimal QuoteVolume { get; set; }
        public decimal ChangePercentage24h { get; set; }
        public decimal? BestBidPrice { get; set; }
        public decimal? BestAskPrice { get; set; }
    }

    public class GateIoTickerUpdate
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal LastPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal BaseVolume { get; set; }
        public decimal QuoteVolume { get; set; }
        public decimal ChangePercentage24h { get; set; }
    }

    public class GateIoPerpTicker
    {
        public string Contract { get; set; } = string.Empty;
        public decimal LastPrice { get; set; }
        public decimal? MarkPrice { get; set; }
        public decimal? IndexPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ChangePercentage { get; set; }
        /// <summary>Volume in contracts.</summary>
        public decimal Volume24Hours { get; set; }
        public decimal BaseVolume { get; set; }
        public decimal QuoteVolume { get; set; }
        /// <summary>The funding rate fed for the contract (0 when none was).</summary>
        public decimal FundingRate { get; set; }
    }

    public class GateIoPerpTickerUpdate
    {
        public string Contract { get; set; } = string.Empty;
        public decimal LastPrice { get; set; }
        public decimal? MarkPrice { get; set; }
        public decimal? IndexPrice { get; set; }
        public decimal ChangePercentage { get; set; }
        public decimal BaseVolume { get; set; }
    }

    public class GateIoKline
    {
        public DateTime OpenTime { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ClosePrice { get; set; }
        public decimal BaseVolume { get; set; }
        public decimal QuoteVolume { get; set; }
    }

    public class GateIoKlineUpdate : GateIoKline
    {
        public string Symbol { get; set; } = string.Empty;
        public bool Final { get; set; }
    }

    public class GateIoPerpKline
    {
        public DateTime OpenTime { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ClosePrice { get; set; }
        /// <summary>Volume in contracts.</summary>
        public decimal Volume { get; set; }
        public decimal? QuoteVolume { get; set; }
    }

    public class GateIoPerpKlineUpdate : GateIoPerpKline
    {
        public string Contract { get; set; } = string.Empty;
    }

    public class GateIoTrade
    {
        public long Id { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public DateTime CreateTime { get; set; }
        public OrderSide Side { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
    }

    public class GateIoTradeUpdate
    {
        public long Id { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public DateTime CreateTime { get; set; }
        public OrderSide Side { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
    }

    public class GateIoPerpTrade
    {
        public long Id { get; set; }
        public string Contract { get; set; } = string.Empty;
        public DateTime CreateTime { get; set; }
        public decimal Price { get; set; }
        /// <summary>Contracts; negative when the taker sold.</summary>
        public decimal Quantity { get; set; }
    }

    public class GateIoPerpTradeUpdate : GateIoPerpTrade
    {
    }

    public class GateIoUserTrade
    {
        public long Id { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public long OrderId { get; set; }
        public OrderSide Side { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public decimal Fee { get; set; }
        public string? FeeAsset { get; set; }
        public DateTime CreateTime { get; set; }
    }

    public class GateIoBalance
    {
        public string Asset { get; set; } = string.Empty;
        public decimal Available { get; set; }
        public decimal Locked { get; set; }
    }

    public class GateIoBalanceUpdate
    {
        public string Asset { get; set; } = string.Empty;
        public decimal Total { get; set; }
        public decimal Available { get; set; }
        public decimal Change { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class GateIoAccountInfo
    {
        public long UserId { get; set; }
    }

    public class GateIoFuturesAccount
    {
        public long UserId { get; set; }
        public string Asset { get; set; } = string.Empty;
        public decimal Total { get; set; }
        public decimal Available { get; set; }
        public decimal UnrealisedPnl { get; set; }
    }

    public class GateIoPerpBalanceUpdate
    {
        public string Asset { get; set; } = string.Empty;
        public decimal Balance { get; set; }
        public decimal Change { get; set; }
        public DateTime Time { get; set; }
    }

    public class GateIoOrder
    {
        public long Id { get; set; }
        public string? ClientOrderId { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public OrderType Type { get; set; }
        public OrderStatus Status { get; set; }
        public TimeInForce TimeInForce { get; set; }
        public decimal? Price { get; set; }
        public decimal Quantity { get; set; }
        public decimal QuantityFilled { get; set; }
        public decimal QuantityRemaining { get; set; }
        public decimal? AveragePrice { get; set; }
        public decimal Fee { get; set; }
        public string? FeeAsset { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime? UpdateTime { get; set; }
    }

    public class GateIoOrderUpdate
    {
        public string Id { get; set; } = string.Empty;
        public string Symbol { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public OrderType OrderType { get; set; }
        public OrderFinishType FinishType { get; set; }
        public decimal? Price { get; set; }
        public decimal Quantity { get; set; }
        public decimal QuantityFilled { get; set; }
        public decimal QuantityRemaining { get; set; }
        public decimal? AveragePrice { get; set; }
        public decimal Fee { get; set; }
        public string? FeeAsset { get; set; }
        public DateTime? UpdateTime { get; set; }
    }

    public class GateIoTriggerOrderUpdate
    {
        public string Id { get; set; } = string.Empty;
        public string Symbol { get; set; } = string.Empty;
        public OrderSide OrderSide { get; set; }
        public OrderType OrderType { get; set; }
        public TriggerType TriggerType { get; set; }
        public decimal TriggerPrice { get; set; }
        public decimal? Price { get; set; }
        public decimal? StopPrice { get; set; }
        public bool IsStopOrder { get; set; }
        public decimal Quantity { get; set; }
        /// <summary>The order placed once triggered; 0 while not fired.</summary>
        public long FiredOrderId { get; set; }
        public DateTime? FireTime { get; set; }
    }

    public class GateIoPerpOrder
    {
        public long Id { get; set; }
        public string Contract { get; set; } = string.Empty;
        /// <summary>Contracts; negative for a sell.</summary>
        public decimal Quantity { get; set; }
        public decimal QuantityRemaining { get; set; }
        /// <summary>0 for a market order.</summary>
        public decimal? Price { get; set; }
        public decimal? FillPrice { get; set; }
        public OrderStatus Status { get; set; }
        public OrderFinishType? FinishedAs { get; set; }
        public TimeInForce TimeInForce { get; set; }
        public bool IsReduceOnly { get; set; }
        public bool IsClose { get; set; }
        public decimal? MakerFee { get; set; }
        public decimal? TakerFee { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime? FinishTime { get; set; }
    }

    public class GateIoTriggerInfo
    {
        public TriggerType TriggerType { get; set; }
        public PriceType PriceType { get; set; }
        public decimal Price { get; set; }
    }

    public class GateIoPerpTriggerOrderDetails
    {
        public string Contract { get; set; } = string.Empty;
        /// <summary>Contracts; negative for a sell, 0 to close the whole position.</summary>
        public decimal Quantity { get; set; }
        /// <summary>0 for a market order.</summary>
        public decimal? Price { get; set; }
        public CloseSide? CloseSide { get; set; }
        public bool ReduceOnly { get; set; }
        public TimeInForce TimeInForce { get; set; }
    }

    public class GateIoPerpTriggerOrder
    {
        public long Id { get; set; }
        public FuturesTriggerOrderStatus Status { get; set; }
        public TriggerOrderType? OrderType { get; set; }
        public GateIoTriggerInfo Trigger { get; set; } = new();
        public GateIoPerpTriggerOrderDetails Order { get; set; } = new();
        public long? TradeId { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime? FinishTime { get; set; }
    }

    public class GateIoPerpTriggerOrderUpdate : GateIoPerpTriggerOrder
    {
    }

    public class GateIoPosition
    {
        public string Contract { get; set; } = string.Empty;
        /// <summary>Contracts; negative for a short.</summary>
        public decimal Size { get; set; }
        public decimal? EntryPrice { get; set; }
        public decimal? MarkPrice { get; set; }
        public decimal? LiquidationPrice { get; set; }
        public decimal? UnrealisedPnl { get; set; }
        public decimal? RealisedPnl { get; set; }
        /// <summary>0 in cross margin.</summary>
        public decimal Leverage { get; set; }
        public decimal? CrossLeverageLimit { get; set; }
        public PositionMode? PositionMode { get; set; }
        public DateTime? UpdateTime { get; set; }
    }

    public class GateIoPositionUpdate : GateIoPosition
    {
    }

    public class GateIoPerpPositionCloseUpdate
    {
        public string Contract { get; set; } = string.Empty;
        public PositionSide Side { get; set; }
        public decimal ProfitAndLoss { get; set; }
        public DateTime Time { get; set; }
    }
}
