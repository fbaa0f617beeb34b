// Stand-in for HTX.Net (not served here): the HTX enums with the members the project names.
namespace HTX.Net.Enums
{
    public enum OrderSide
    {
        Buy,
        Sell
    }

    public enum SymbolStatus
    {
        Unknown,
        Online,
        Offline,
        Suspended,
        PreOnline,
        TransferBoard,
        Fuse,
        Limited,
        Listed,
        Delisting,
        Delisted
    }

    public enum ContractStatus
    {
        Unknown,
        Listing,
        Listed,
        PendingListing,
        Suspension,
        Suspending,
        Delivering,
        Delivered,
        Delisting,
        Delisted
    }

    public enum KlineInterval
    {
        OneMinute,
        FiveMinutes,
        FifteenMinutes,
        ThirtyMinutes,
        OneHour,
        FourHours,
        OneDay,
        OneWeek,
        OneMonth
    }
}
