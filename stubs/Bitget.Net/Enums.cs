// Stand-in for Bitget.Net (not served here): the Bitget enums with the members the project uses. Names the project uses for the same
// meaning (Trading/Online, CrossMargin/Crossed, Triggered/Executed, Rejected/Failed) are one value. Interval enums carry their
// length in seconds.
namespace Bitget.Net.Enums
{
    /// <summary>The futures product types; each is one market of the stand-in exchange.</summary>
    public enum BitgetProductTypeV2
    {
        UsdtFutures,
        UsdcFutures,
        CoinFutures
    }

    public enum SymbolStatus
    {
        Offline,
        Gray,
        Halt,
        Online,
        Trading = Online
    }

    public enum BitgetOrderSide
    {
        Buy,
        Sell
    }

    public enum BitgetFuturesKlineInterval
    {
        OneMinute = 60,
        FiveMinutes = 300,
        FifteenMinutes = 900,
        ThirtyMinutes = 1800,
        OneHour = 3600,
        FourHours = 14400,
        SixHours = 21600,
        TwelveHours = 43200,
        OneDay = 86400,
        OneWeek = 604800,
        OneMonth = 2592000
    }

    public enum BitgetStreamKlineIntervalV2
    {
        OneMinute = 60,
        FiveMinutes = 300,
        FifteenMinutes = 900,
        ThirtyMinutes = 1800,
        OneHour = 3600,
        FourHours = 14400,
        SixHours = 21600,
        TwelveHours = 43200,
        OneDay = 86400,
        OneWeek = 604800,
        OneMonth = 2592000
    }
}

namespace Bitget.Net.Enums.V2
{
    public enum KlineInterval
    {
        OneMinute = 60,
        FiveMinutes = 300,
        FifteenMinutes = 900,
        ThirtyMinutes = 1800,
        OneHour = 3600,
        FourHours = 14400,
        SixHours = 21600,
        TwelveHours = 43200,
        OneDay = 86400,
        OneWeek = 604800,
        OneMonth = 2592000
    }

    public enum OrderSide
    {
        Buy,
        Sell
    }

    public enum OrderType
    {
        Limit,
        Market
    }

    public enum TimeInForce
    {
        GoodTillCanceled,
        ImmediateOrCancel,
        FillOrKill,
        PostOnly
    }

    public enum OrderStatus
    {
        Initial,
        New,
        Live,
        PartiallyFilled,
        Filled,
        Cancelled,
        Rejected,
        Triggered,
        CancelledByService,
        CancelledByUser
    }

    public enum MarginMode
    {
        Crossed,
        CrossMargin = Crossed,
        Isolated
    }

    public enum PositionSide
    {
        Net,
        Long,
        Short
    }

    public enum FuturesSymbolStatus
    {
        Normal,
        Maintain,
        LimitOpen,
        RestrictedApi
    }

    public enum ContractType
    {
        Perpetual,
        Delivery
    }

    /// <summary>The kind of a futures trigger order: a plain trigger (NormalPlan) or a take profit / stop loss.</summary>
    public enum TriggerOrderPlanType
    {
        NormalPlan,
        TakeProfit,
        StopLoss,
        StopLossLimit,
        TrailingStopLoss,
        PartialTakeProfit,
        PartialStopLoss
    }

    /// <summary>The kind of a futures trigger order in its updates.</summary>
    public enum UpdatePlanType
    {
        NormalPlan,
        TakeProfit,
        StopLoss,
        StopLossLimit,
        TrailingStopLoss,
        PartialTakeProfit,
        PartialStopLoss,
        UpdateTpSl
    }

    public enum TriggerOrderStatus
    {
        Live,
        NotTriggered,
        Executed,
        Triggered = Executed,
        Finished,
        Cancelled,
        Failed,
        Rejected = Failed
    }

    public enum TriggerPlanType
    {
        NormalTrigger,
        TrackPlan
    }

    public enum PlanType
    {
        PositionTakeProfit,
        PositionStopLoss
    }

    public enum TriggerPlanTypeFilter
    {
        Normal,
        TakeProfitAndStopLoss
    }

    public enum CancelTriggerPlanTypeFilter
    {
        NormalPlan,
        Profit,
        Loss
    }

    public enum TriggerPriceType
    {
        LastPrice,
        MarkPrice
    }
}
