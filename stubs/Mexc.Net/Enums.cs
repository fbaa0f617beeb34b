// Stand-in for Mexc.Net (not served here): the MEXC enums with the members the project uses. Names the project uses for the same
// meaning (Untriggered/UnTriggered, Untriggered/Uncompleted, Filled/Completed) are one value. Interval enums carry their length in
// seconds.
namespace Mexc.Net.Enums
{
    public enum OrderSide
    {
        Buy,
        Sell
    }

    public enum OrderType
    {
        Limit,
        Market,
        LimitMaker,
        ImmediateOrCancel,
        FillOrKill,
        TpSlOrder
    }

    public enum OrderStatus
    {
        New,
        PartiallyFilled,
        Filled,
        Canceled,
        PartiallyCanceled
    }

    public enum SymbolStatus
    {
        Trading,
        BreakingTrading,
        NotTraded
    }

    public enum ContractStatus
    {
        Enabled,
        WaitingOpen,
        Offline,
        Hidden,
        FundEmpty
    }

    /// <summary>Open long, close short (buys), open short, close long (sells).</summary>
    public enum FuturesOrderSide
    {
        OpenLong,
        CloseShort,
        OpenShort,
        CloseLong
    }

    public enum FuturesOrderType
    {
        Limit,
        ConventionalLimit = Limit,
        PostOnly,
        ImmediateOrCancel,
        FillOrKill,
        Market,
        ConventionalMarket = Market
    }

    /// <summary>Where a futures order stands: inactive, waiting (Untriggered), filled, cancelled or invalid.</summary>
    public enum FuturesOrderStatus
    {
        Inactive,
        Untriggered,
        Uncompleted = Untriggered,
        Filled,
        Completed = Filled,
        Canceled,
        Invalid
    }

    public enum TpSlStatus
    {
        Untriggered,
        UnTriggered = Untriggered,
        Executed,
        Cancelled,
        Invalid,
        Failed
    }

    public enum TpSlType
    {
        TakeProfit,
        StopLoss
    }

    public enum MarginType
    {
        Isolated,
        Cross
    }

    public enum PositionSide
    {
        Long,
        Short
    }

    public enum PositionStatus
    {
        Holding,
        SystemHolding,
        Closed
    }

    public enum PositionMode
    {
        Hedge,
        OneWay
    }

    public enum TriggerType
    {
        GreaterThanOrEqual,
        LessThanOrEqual
    }

    public enum TriggerPriceType
    {
        Latest,
        FairPrice,
        IndexPrice
    }

    public enum ExecuteCycle
    {
        TwentyFourHours,
        SevenDays
    }

    public enum CallbackType
    {
        Percentage,
        Value
    }

    public enum VolumeType
    {
        ExecutedPosition,
        AllPositions
    }

    public enum KlineInterval
    {
        OneMinute = 60,
        FiveMinutes = 300,
        FifteenMinutes = 900,
        ThirtyMinutes = 1800,
        OneHour = 3600,
        FourHour = 14400,
        OneDay = 86400,
        OneWeek = 604800
    }

    public enum FuturesKlineInterval
    {
        OneMinute = 60,
        FiveMinutes = 300,
        FifteenMinutes = 900,
        ThirtyMinutes = 1800,
        OneHour = 3600,
        FourHours = 14400,
        EightHours = 28800,
        OneDay = 86400,
        OneWeek = 604800
    }
}
