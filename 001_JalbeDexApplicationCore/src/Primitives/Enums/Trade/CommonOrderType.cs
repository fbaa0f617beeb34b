/*
 * Order types from many exchanges gathered in one shared enum, with Undefined at zero. Blank lines
 * divide the members into groups: plain and stop or take profit types, then Liquidation, then
 * trailing, then execution-style and trailing variants. A long run of stop, partial, paired,
 * borrow and repay types follows, and trigger and algorithmic types close the enum.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Trade
{
    public enum CommonOrderType
    {
        /// <summary>
        /// Undefined is the zero value, so an unset field of this type reads as Undefined.
        /// </summary>
        Undefined,
        Limit,
        Market,
        LimitMaker,
        StopMarket,
        StopLimit,
        StopLossMarket,
        StopLossLimit,
        TakeProfitMarket,
        TakeProfitLimit,

        Liquidation,

        TrailingStopMarket,

        /// <summary>
        /// FillOrKill, PostOnly and ImmediateOrCancel are members of this enum as order types, not
        /// a separate setting.
        /// </summary>
        FillOrKill,
        PostOnly,
        OptimalLimitOrder,
        ImmediateOrCancel,
        MarketMakerProtection,
        MarketMakerProtectionPostOnly,
        TrailingStopLimit,
        TrailingProfitMarket,
        TrailingProfitLimit,

        Stop,
        PartialStopLossMarket,
        PartialStopLossLimit,
        PartialTakeProfitMarket,
        PartialTakeProfitLimit,
        TpSlOrderMarket,
        TpSlOrderLimit,
        OcoOrderMarket,
        OcoOrderLimit,
        MmRateCloseMarket,
        BidirectionalTpslOrderMarket,
        BidirectionalTpslOrderLimit,
        MmRateCloseLimit,
        LimitRepay,
        MarketRepay,
        LimitBorrow,
        MarketBorrow,
        LimitBorrowRepay,
        TrailingTpSl,
        TpSlOrder,
        Conditional,
        /// <summary>Trigger and algorithmic order types the order book lists as stop-like.</summary>
        TimeReached,
        FirstTouch,
        DoubleTouch,
        TwapLimit,
        VwapLimit,
        IcebergLimit,
        PeggedMarket,
        PeggedLimit,
        Reserve,
        /// <summary>
        /// The members ending in Start form their own run at the end of the enum, after the trigger
        /// types.
        /// </summary>
        BuyStart,
        StaircaseStart,
        TWAPStart,
        GridStart,
        VWAPStart,
        IcebergStart,
        ScaledStart
    }
}
