// Stand-in for Bybit.Net (not served here): the Bybit enums with the members the project uses. Interval enums carry their length
// in seconds, which the stand-in clients turn into the candle length of the stand-in exchange.
namespace Bybit.Net.Enums
{
    public enum Category
    {
        Spot,
        Linear,
        Inverse,
        Option
    }

    public enum AccountType
    {
        Unified,
        Spot,
        Contract,
        Investment,
        CopyTrading,
        Option,
        Fund
    }

    public enum ContractTypeV5
    {
        LinearPerpetual,
        LinearFutures,
        InversePerpetual,
        InverseFutures
    }

    public enum KlineInterval
    {
        OneMinute = 60,
        ThreeMinutes = 180,
        FiveMinutes = 300,
        FifteenMinutes = 900,
        ThirtyMinutes = 1800,
        OneHour = 3600,
        TwoHours = 7200,
        FourHours = 14400,
        SixHours = 21600,
        TwelveHours = 43200,
        OneDay = 86400,
        OneWeek = 604800,
        OneMonth = 2592000
    }

    public enum OpenInterestInterval
    {
        FiveMinutes = 300,
        FifteenMinutes = 900,
        ThirtyMinutes = 1800,
        OneHour = 3600,
        FourHours = 14400,
        OneDay = 86400
    }

    public enum NewOrderType
    {
        Market,
        Limit
    }

    public enum OrderType
    {
        Market,
        Limit,
        LimitMaker
    }

    public enum OrderSide
    {
        Buy,
        Sell
    }

    public enum OrderFilter
    {
        Order,
        TpSlOrder,
        StopOrder
    }

    public enum OrderStatus
    {
        Created,
        New,
        Rejected,
        PartiallyFilled,
        PartiallyFilledCanceled,
        Filled,
        Cancelled,
        Untriggered,
        Triggered,
        Deactivated,
        Active,
        PendingCancel
    }

    /// <summary>Position index: one-way mode holds a single merged position per symbol.</summary>
    public enum PositionIdx
    {
        OneWayMode = 0,
        MergedSingle = OneWayMode,
        BuyHedgeMode = 1,
        SellHedgeMode = 2
    }

    public enum PositionSide
    {
        None,
        Buy,
        Sell
    }

    public enum StopLossTakeProfitMode
    {
        Full,
        Partial
    }

    public enum StopOrderType
    {
        TakeProfit,
        StopLoss,
        TrailingStop,
        TrailingProfit,
        Stop,
        PartialTakeProfit,
        PartialStopLoss,
        TpslOrder,
        TpSlOrder = TpslOrder,
        OcoOrder,
        MmRateClose,
        BidirectionalTpslOrder,
        Tslresult
    }

    public enum SymbolStatus
    {
        PreLaunch,
        Trading,
        Settling,
        Delivering,
        Closed
    }

    public enum TimeInForce
    {
        GoodTillCanceled,
        ImmediateOrCancel,
        FillOrKill,
        PostOnly
    }

    public enum TradeMode
    {
        CrossMargin,
        Isolated,
        IsolatedMargin = Isolated
    }

    public enum TriggerDirection
    {
        Rise,
        Fall
    }

    public enum TriggerType
    {
        LastPrice,
        MarkPrice,
        IndexPrice
    }
}
