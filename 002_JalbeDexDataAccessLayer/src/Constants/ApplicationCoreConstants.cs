namespace JalbeDex.ApplicationCore.Primitives;

/// <summary>
/// The constants 002 reads as JalbeDex.ApplicationCore.Primitives.Constants.X (no part declares them).
/// </summary>
internal static class Constants
{
    /// <summary>Gate perpetual futures settle currency.</summary>
    public const string SETTLE = "usdt";

    /// <summary>gRPC metadata keys of the agg-trade feed (lower case, as gRPC requires).</summary>
    public static class VkHeaders
    {
        public const string AggTradeExchangeType = "x-exchange-type";
        public const string AuthorizationHeader = "authorization";
    }
}
