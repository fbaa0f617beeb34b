namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.TigerX;

/// <summary>
/// Keys and event types of the TigerX private websocket messages.
/// </summary>
public static class SubscriptionTypeMapping
{
    public const string JsonType = "type";
    public const string JsonLogin = TigerXDefaults.Login;
    public const string JsonTrades = "trades";
    public const string JsonOrders = "orders";
    public const string JsonOrdersCrossed = "orders_crossed";
    public const string JsonAccount = "account";
    public const string JsonOrdersAlgo = "orders_algo";
    public const string JsonOrdersAlgoCrossed = "orders_algo_crossed";
}

/// <summary>
/// Fields of a TigerX websocket command reply.
/// </summary>
public static class CommonParameters
{
    public const string Code = "code";
    public const string Data = "data";
}
