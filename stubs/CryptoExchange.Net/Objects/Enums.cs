// Stand-in for CryptoExchange.Net (not served here): the shared enums the callers name.
namespace CryptoExchange.Net.Objects
{
    public enum OrderBookStatus
    {
        Disconnected,
        Connecting,
        Reconnecting,
        Syncing,
        Synced,
        Disposing,
        Disposed
    }

    public enum OrderBookEntryType
    {
        Ask,
        Bid
    }

    public enum RateLimitingBehaviour
    {
        Fail,
        Wait
    }

    public enum ReconnectPolicy
    {
        Disabled,
        FixedDelay,
        ExponentialBackoff
    }

    public enum SocketUpdateType
    {
        Snapshot,
        Update
    }
}
