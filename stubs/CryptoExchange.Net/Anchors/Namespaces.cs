// Stand-in for CryptoExchange.Net (not served here): the project imports these namespaces of the library but uses no type from them
// (RestClientExchangeSetEncapsulation, the CryptoCom/Coinbase info sub-services, IExchangeInfoService, SubscriptionLifecycle, the Gate
// chart/ticks sub-services, BinanceBTCUSDTCorrelationService); an import needs the namespace to exist.
namespace CryptoExchange.Net.CommonObjects
{
    internal static class NamespaceAnchor
    {
    }
}

namespace CryptoExchange.Net.SharedApis
{
    internal static class NamespaceAnchor
    {
    }
}

namespace CryptoExchange.Net.Sockets
{
    internal static class NamespaceAnchor
    {
    }
}

namespace CryptoExchange.Net.Enums
{
    internal static class NamespaceAnchor
    {
    }
}
