/*
 * Protobuf market enum whose OriginalName attributes keep each member's wire name.
 */
using Google.Protobuf.Reflection;

namespace Lorvinor.Aggtrades;

public enum Market
{
    [OriginalName("MARKET_UNSPECIFIED")]
    Unspecified = 0,

    [OriginalName("MARKET_FUTURES")]
    Futures = 1,

    [OriginalName("MARKET_SPOT")]
    Spot = 2
}
