// Constant tables 002 reads under JalbeDex.ApplicationCore.Primitives.Constants.* and no part declares.

namespace JalbeDex.ApplicationCore.Primitives.Constants
{
    /// <summary>gRPC metadata keys of the agg-trade feed (lower case, as gRPC requires).</summary>
    internal static class VkHeaders
    {
        public const string AggTradeExchangeType = "x-exchange-type";
        public const string AuthorizationHeader = "authorization";
    }
}

namespace JalbeDex.ApplicationCore.Primitives.Constants.Info.Exchanges
{
    /// <summary>Aster spot: the asset fees can be paid in, and the main quote coin.</summary>
    internal static class SpotExchangeInfo
    {
        public const string FeeCurrency = "ASTER";
        public const string MainStableCoin = "USDT";
    }
}
