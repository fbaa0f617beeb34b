namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter.Native;

/// <summary>
/// Stored as a byte, so the numeric values must stay fixed.
/// </summary>
public enum LighterOrderType : byte
{
    /// <summary>
    /// Trades will execute at the best available price or better.
    /// </summary>
    Limit = 0,

    /// <summary>
    /// Executes immediately against the book at whatever price is available.
    /// </summary>
    Market = 1,

    /// <summary>
    /// Stop-loss market order.
    /// </summary>
    StopLoss = 2,

    /// <summary>
    /// Stop-loss order that is placed as a limit order when a certain price level is hit.
    /// </summary>
    StopLossLimit = 3,

    /// <summary>
    /// Take-profit market order.
    /// </summary>
    TakeProfit = 4,

    /// <summary>
    /// Take-profit order that is placed as a limit order when a certain price level is hit.
    /// </summary>
    TakeProfitLimit = 5,

    /// <summary>
    /// TWAP order that splits orders across multiple intervals over a given time period, with limit orders placed to minimize price impact.
    /// </summary>
    Twap = 6
}

/// <summary>
/// Time-in-force types for orders.
/// </summary>
public enum LighterTimeInForce : byte
{
    /// <summary>
    /// Immediate or Cancel order type.
    /// </summary>
    ImmediateOrCancel = 0,

    /// <summary>
    /// Good-Till-Time order type.
    /// </summary>
    GoodTillTime = 1,

    /// <summary>
    /// Post-Only order type.
    /// </summary>
    PostOnly = 2
}


/// <summary>
/// Byte-valued like the other enums; values must match what the exchange expects.
/// </summary>
public enum LighterCancelAllOrdersTimeInForce : byte
{
    Immediate = 0,

    Scheduled = 1,

    Abandon = 2
}


/// <summary>
/// Cross shares margin across positions; Isolated keeps it per position.
/// </summary>
public enum LighterMarginMode : byte
{
    Cross = 0,

    Isolated = 1
}

/// <summary>
/// Says whether margin is added to or taken from a position.
/// </summary>
public enum LighterUpdateMarginDirection : byte
{
    Add = 0,

    Remove = 1
}
