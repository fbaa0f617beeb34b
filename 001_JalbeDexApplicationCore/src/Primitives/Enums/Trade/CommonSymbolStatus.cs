namespace JalbeDex.ApplicationCore.Primitives.Enums.Trade;

/// <summary>
/// Symbol states merged from several exchanges; only Trading plainly marks a symbol as open for
/// trading.
/// </summary>
public enum CommonSymbolStatus
{
    NotTrading,
    Trading,
    PreTrading,
    PendingTrading,
    AuctionMatch,
    PreDelivering,
    Delivering,
    PreSettle,
    Settling,
    PreLaunch,
    PreOpen,
    Buyable,
    Sellable,
    Gray,
    Limited,
    RestrictedApi,
    /// <summary>States the pair overlay names that no exchange mapping above gives.</summary>
    Unknown,
    Active,
    Suspended,
    Break,
    Listed,
    Delisted,
    ForceClose,
    MarginTrade,
    NotOnline,
    PostOnly
}
