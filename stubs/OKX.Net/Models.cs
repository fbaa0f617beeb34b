// Stand-in for OKX.Net (not served here): the OKX models the project reads. The stand-in clients fill them from the stand-in
// exchange; a value the stand-in exchange does not keep stays null. Derivative quantities are in contracts.
using OKX.Net.Enums;

namespace OKX.Net.Objects.Public
{
    public class OKXInstrument
    {
        public InstrumentType InstrumentType { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public string Underlying { get; set; } = string.Empty;
        public string BaseAsset { get; set; } = string.Empty;
        public string QuoteAsset { get; set; } = string.Empty;
        public decimal? ContractValue { get; set; }
        public decimal? TickSize { get; set; }
        public decimal? LotSize { get; set; }
        public decimal? MinimumOrderSize { get; set; }
        public decimal? MaxLeverage { get; set; }
        public InstrumentState State { get; set; }
    }

    public class OKXFundingRate
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal? FundingRate { get; set; }
        public DateTime NextFundingTime { get; set; }
    }

    public class OKXMarkPrice
    {
        public InstrumentType InstrumentType { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public decimal? MarkPrice { get; set; }
        public DateTime Time { get; set; }
    }

    public class OKXOpenInterest
    {
        public InstrumentType InstrumentType { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public decimal? OpenInterest { get; set; }
        public DateTime Time { get; set; }
    }
}

namespace OKX.Net.Objects.Market
{
    public class OKXTicker
    {
        public InstrumentType InstrumentType { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public decimal? LastPrice { get; set; }
        public decimal? OpenPrice { get; set; }
        public decimal? HighPrice { get; set; }
        public decimal? LowPrice { get; set; }
        public decimal? BestBidPrice { get; set; }
        public decimal? BestAskPrice { get; set; }
        public decimal Volume { get; set; }
        public decimal QuoteVolume { get; set; }
        public DateTime Time { get; set; }
    }

    public class OKXKline
    {
        public DateTime Time { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ClosePrice { get; set; }
        public decimal Volume { get; set; }
        public decimal VolumeCurrencyQuote { get; set; }
        public bool Confirm { get; set; }
    }

    public class OKXTrade
    {
        public string Symbol { get; set; } = string.Empty;
        public long TradeId { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public OrderSide Side { get; set; }
        public DateTime Time { get; set; }
    }
}

namespace OKX.Net.Objects.Account
{
    public class OKXAccountBalance
    {
        public decimal? TotalEquity { get; set; }
        public DateTime UpdateTime { get; set; }
        public OKXAccountBalanceDetail[] Details { get; set; } = [];
    }

    public class OKXAccountBalanceDetail
    {
        public string Asset { get; set; } = string.Empty;
        public decimal? Equity { get; set; }
        public decimal? CashBalance { get; set; }
        public decimal? AvailableBalance { get; set; }
        public decimal? FrozenBalance { get; set; }
        public decimal? UnrealizedProfitAndLoss { get; set; }
    }

    public class OKXAccountConfiguration
    {
        public string ApiKey { get; set; } = string.Empty;
        public PositionMode PositionMode { get; set; }
    }

    /// <summary>One-way (net) or long/short positions.</summary>
    public enum PositionMode
    {
        NetMode,
        LongShortMode
    }

    public class OKXPosition
    {
        public InstrumentType InstrumentType { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public PositionSide PositionSide { get; set; }
        public MarginMode MarginMode { get; set; }
        /// <summary>Contracts held; in net mode negative for a short.</summary>
        public decimal? PositionsQuantity { get; set; }
        public decimal? AveragePrice { get; set; }
        public decimal? MarkPrice { get; set; }
        public decimal? LiquidationPrice { get; set; }
        public decimal? UnrealizedPnl { get; set; }
        public decimal? RealizedPnl { get; set; }
        public decimal? Leverage { get; set; }
        public decimal? Fee { get; set; }
        public decimal? BreakEvenPrice { get; set; }
        public string? MarginAsset { get; set; }
        public DateTime? UpdateTime { get; set; }
    }
}

namespace OKX.Net.Objects.Trade
{
    public class OKXOrder
    {
        public InstrumentType InstrumentType { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public long? OrderId { get; set; }
        public string? ClientOrderId { get; set; }
        public OrderSide OrderSide { get; set; }
        public OrderType OrderType { get; set; }
        public OrderStatus OrderState { get; set; }
        public decimal? Price { get; set; }
        public decimal? Quantity { get; set; }
        public decimal? QuantityFilled { get; set; }
        public decimal? AveragePrice { get; set; }
        public bool ReduceOnly { get; set; }
        public DateTime? CreateTime { get; set; }
        public DateTime? UpdateTime { get; set; }
    }

    public class OKXOrderUpdate : OKXOrder
    {
        public decimal? AccumulatedFillQuantity { get; set; }
        public decimal? Fee { get; set; }
        public string? FeeAsset { get; set; }
    }

    public class OKXOrderPlaceResponse
    {
        public long? OrderId { get; set; }
        public string? ClientOrderId { get; set; }
    }

    public class OKXOrderCancelRequest
    {
        public string Symbol { get; set; } = string.Empty;
        public string? OrderId { get; set; }
        public string? ClientOrderId { get; set; }
    }

    public class OKXOrderCancelResponse
    {
        public long? OrderId { get; set; }
        public string? ClientOrderId { get; set; }
    }

    public class OKXAlgoOrder
    {
        public InstrumentType InstrumentType { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public string? AlgoId { get; set; }
        /// <summary>The order the algo order placed once triggered.</summary>
        public long? OrderId { get; set; }
        public AlgoOrderType OrderType { get; set; }
        public AlgoOrderState State { get; set; }
        public OrderSide OrderSide { get; set; }
        public PositionSide? PositionSide { get; set; }
        public decimal? Quantity { get; set; }
        public bool ReduceOnly { get; set; }
        public decimal? TakeProfitTriggerPrice { get; set; }
        public decimal? TakeProfitOrderPrice { get; set; }
        public decimal? StopLossTriggerPrice { get; set; }
        public decimal? StopLossOrderPrice { get; set; }
        public DateTime? CreateTime { get; set; }
    }

    public class OKXAlgoOrderUpdate : OKXAlgoOrder
    {
    }

    public class OKXAlgoOrderRequest
    {
        public string? AlgoOrderId { get; set; }
        public string Symbol { get; set; } = string.Empty;
    }

    public class OKXAlgoOrderResponse
    {
        public string? AlgoId { get; set; }
        public string? ClientAlgoId { get; set; }
    }

    public class OKXUserTrade
    {
        public InstrumentType InstrumentType { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public long? TradeId { get; set; }
        public long? OrderId { get; set; }
        public OrderSide OrderSide { get; set; }
        public decimal? FillPrice { get; set; }
        public decimal? QuantityFilled { get; set; }
        public decimal? Fee { get; set; }
        public string? FeeAsset { get; set; }
        public DateTime FillTime { get; set; }
    }
}
