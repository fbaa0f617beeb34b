/*
 * Builds SubscriptionLifecycle objects for price updates, each wrapping one of PriceUpdater's
 * KLine subscribe methods as its first constructor argument, with the other two arguments passed
 * as null. One family is typed on a single CurrencyPair and uses the per-pair subscribe methods.
 * The family returning SubscriptionLifecycle<HashSet<CurrencyPair>> uses the SubscribeAll…
 * methods, which take a whole set of pairs. Each factory creates a new lifecycle on every call and
 * keeps no state of its own. Many factories share one subscribe method, so editing that method
 * changes every lifecycle built on it.
 */
using Binance.Net.Interfaces.Clients;
using HTX.Net.Interfaces.Clients;
using Mexc.Net.Interfaces.Clients;
using JalbeDex.ApplicationCore.Interfaces.Cache;
using JalbeDex.ApplicationCore.Interfaces.CryptoExchanges;
using JalbeDex.ApplicationCore.Interfaces.WalletInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.DataAccessLayer.Cache;
using Websocket.Client;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common;

/// <summary>
/// Provides real-time price updates for multiple cryptocurrency exchanges using WebSocket subscriptions.
/// </summary>
public partial class PriceUpdater : IDisposable
{
    /// <summary>
    /// The subscribe delegate passed here is SubscribeBinanceKLinesPairs, so any change to that
    /// method changes what this lifecycle does.
    /// </summary>
    private SubscriptionLifecycle<CurrencyPair> SubscribeOKXWebSocket()
    {
        return new SubscriptionLifecycle<CurrencyPair>(SubscribeBinanceKLinesPairs, null, null);
    }

    /// <summary>
    /// The subscribe delegate passed here is SubscribeOKXKLinesPairs. It pairs with
    /// SubscribeOKXWebSocket above, which uses the Binance method.
    /// </summary>
    private SubscriptionLifecycle<CurrencyPair> SubscribeBinanceWebSocket()
    {
        return new SubscriptionLifecycle<CurrencyPair>(SubscribeOKXKLinesPairs, null, null);
    }

    /// <summary>
    /// The subscribe delegate passed here is SubscribeBybitKLinesPairs. SubscribeBybitWebSocket
    /// below uses the KuCoin method.
    /// </summary>
    private SubscriptionLifecycle<CurrencyPair> SubscribeKuCoinWebSocket()
    {
        return new SubscriptionLifecycle<CurrencyPair>(SubscribeBybitKLinesPairs, null, null);
    }

    private SubscriptionLifecycle<CurrencyPair> SubscribeBybitWebSocket()
    {
        return new SubscriptionLifecycle<CurrencyPair>(SubscribeKuCoinKLinesPairs, null, null);
    }

    /// <summary>
    /// Uses the same SubscribeGateIoKLinesPairs delegate as SubscribeGateIoWebSocket1. Lifecycles
    /// from either factory run the same subscribe logic.
    /// </summary>
    private SubscriptionLifecycle<CurrencyPair> SubscribeGateIoWebSocket()
    {
        return new SubscriptionLifecycle<CurrencyPair>(SubscribeGateIoKLinesPairs, null, null);
    }

    private SubscriptionLifecycle<CurrencyPair> SubscribeGateIoWebSocket1()
    {
        return new SubscriptionLifecycle<CurrencyPair>(SubscribeGateIoKLinesPairs, null, null);
    }

    private SubscriptionLifecycle<CurrencyPair> SubscribeBitgetWebSocket()
    {
        return new SubscriptionLifecycle<CurrencyPair>(SubscribeBitgetKLinesPairs, null, null);
    }

    private SubscriptionLifecycle<CurrencyPair> SubscribeMEXCWebSocket()
    {
        return new SubscriptionLifecycle<CurrencyPair>(SubscribeMEXCKLinesPairs, null, null);
    }

    private SubscriptionLifecycle<CurrencyPair> SubscribeAsterWebSocket()
    {
        return new SubscriptionLifecycle<CurrencyPair>(SubscribeAsterKLinesPairs, null, null);
    }

    /// <summary>
    /// Unlike the other Gate.io factories, this one binds SubscribeGateIoKLinesPairs1, so a change
    /// to SubscribeGateIoKLinesPairs does not reach it.
    /// </summary>
    private SubscriptionLifecycle<CurrencyPair> SubscribeGateIoWebSocket2()
    {
        return new SubscriptionLifecycle<CurrencyPair>(SubscribeGateIoKLinesPairs1, null, null);
    }

    private SubscriptionLifecycle<CurrencyPair> SubscribeHTXWebSocket()
    {
        return new SubscriptionLifecycle<CurrencyPair>(SubscribeHtxKLinesPairs, null, null);
    }

    private SubscriptionLifecycle<CurrencyPair> SubscribeBloFinWebSocket()
    {
        return new SubscriptionLifecycle<CurrencyPair>(SubscribeBloFinKLinesPairs, null, null);
    }

    private SubscriptionLifecycle<CurrencyPair> SubscribeHyperLiquidWebSocket()
    {
        return new SubscriptionLifecycle<CurrencyPair>(SubscribeHyperLiquidKLinesPairs, null, null);
    }

    /// <summary>
    /// Binds SubscribeBloFinKLinesPairs1 rather than the SubscribeBloFinKLinesPairs used by
    /// SubscribeBloFinWebSocket, so the two BloFin lifecycles can differ.
    /// </summary>
    private SubscriptionLifecycle<CurrencyPair> SubscribeBloFinWebSocket1()
    {
        return new SubscriptionLifecycle<CurrencyPair>(SubscribeBloFinKLinesPairs1, null, null);
    }

    /// <summary>
    /// Falls back to SubscribeSharedKLinesPairs, like the BitMart, Upbit, Kraken, GateIo3, Vertex,
    /// Shared and Default factories. All of these lifecycles run one subscribe path, so a change to
    /// it affects every one of them.
    /// </summary>
    private SubscriptionLifecycle<CurrencyPair> SubscribeBingXWebSocket()
    {
        return new SubscriptionLifecycle<CurrencyPair>(SubscribeSharedKLinesPairs, null, null);
    }

    private SubscriptionLifecycle<CurrencyPair> SubscribeBitMartWebSocket()
    {
        return new SubscriptionLifecycle<CurrencyPair>(SubscribeSharedKLinesPairs, null, null);
    }

    private SubscriptionLifecycle<CurrencyPair> SubscribeCoinbaseWebSocket()
    {
        return new SubscriptionLifecycle<CurrencyPair>(SubscribeCoinbaseKLinesPairs, null, null);
    }

    private SubscriptionLifecycle<CurrencyPair> SubscribeCryptomComWebSocket()
    {
        return new SubscriptionLifecycle<CurrencyPair>(SubscribeCryptoComKLinesPairs, null, null);
    }

    private SubscriptionLifecycle<CurrencyPair> SubscribeUpbitWebSocket()
    {
        return new SubscriptionLifecycle<CurrencyPair>(SubscribeSharedKLinesPairs, null, null);
    }

    private SubscriptionLifecycle<CurrencyPair> SubscribeKrakenWebSocket()
    {
        return new SubscriptionLifecycle<CurrencyPair>(SubscribeSharedKLinesPairs, null, null);
    }

    private SubscriptionLifecycle<CurrencyPair> SubscribeGateIoWebSocket3()
    {
        return new SubscriptionLifecycle<CurrencyPair>(SubscribeSharedKLinesPairs, null, null);
    }

    private SubscriptionLifecycle<CurrencyPair> SubscribeVertexWebSocket()
    {
        return new SubscriptionLifecycle<CurrencyPair>(SubscribeSharedKLinesPairs, null, null);
    }

    private SubscriptionLifecycle<CurrencyPair> SubscribeSharedWebSocket()
    {
        return new SubscriptionLifecycle<CurrencyPair>(SubscribeSharedKLinesPairs, null, null);
    }

    /// <summary>
    /// Uses the same shared subscribe method as SubscribeSharedWebSocket. Apart from the name, the
    /// two factories are interchangeable.
    /// </summary>
    private SubscriptionLifecycle<CurrencyPair> SubscribeDefaultWebSocket()
    {
        return new SubscriptionLifecycle<CurrencyPair>(SubscribeSharedKLinesPairs, null, null);
    }

    /// <summary>
    /// Starts the set-based family: the lifecycle is typed on HashSet&lt;CurrencyPair&gt;, so its
    /// subscribe delegate, SubscribeAllBinanceKLinesPairs, receives a set of pairs instead of one.
    /// </summary>
    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeOKXWebSocket1()
    {
        return new SubscriptionLifecycle<HashSet<CurrencyPair>>(SubscribeAllBinanceKLinesPairs, null, null);
    }

    /// <summary>
    /// The set-based subscribe delegate passed here is SubscribeAllOKXKLinesPairs, mirroring how
    /// SubscribeBinanceWebSocket binds the OKX per-pair method.
    /// </summary>
    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeBinanceWebSocket1()
    {
        return new SubscriptionLifecycle<HashSet<CurrencyPair>>(SubscribeAllOKXKLinesPairs, null, null);
    }

    /// <summary>
    /// The set-based subscribe delegate passed here is SubscribeAllBybitKLinesPairs, matching the
    /// per-pair wiring of SubscribeKuCoinWebSocket.
    /// </summary>
    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeKuCoinWebSocket1()
    {
        return new SubscriptionLifecycle<HashSet<CurrencyPair>>(SubscribeAllBybitKLinesPairs, null, null);
    }

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeBybitWebSocket1()
    {
        return new SubscriptionLifecycle<HashSet<CurrencyPair>>(SubscribeAllKuCoinKLinesPairs, null, null);
    }

    /// <summary>
    /// Shares SubscribeAllGateIoKLinesPairs with SubscribeGateIoWebSocket5, so both set-based
    /// Gate.io lifecycles run the same subscribe logic.
    /// </summary>
    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeGateIoWebSocket4()
    {
        return new SubscriptionLifecycle<HashSet<CurrencyPair>>(SubscribeAllGateIoKLinesPairs, null, null);
    }

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeGateIoWebSocket5()
    {
        return new SubscriptionLifecycle<HashSet<CurrencyPair>>(SubscribeAllGateIoKLinesPairs, null, null);
    }

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeBitgetWebSocket1()
    {
        return new SubscriptionLifecycle<HashSet<CurrencyPair>>(SubscribeAllBitgetKLinesPairs, null, null);
    }

    /// <summary>
    /// The set-based subscribe delegate passed here is SubscribeAllMEXCKLinesPairs. There is no
    /// set-based factory here for the shared subscribe method.
    /// </summary>
    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeMEXCWebSocket1()
    {
        return new SubscriptionLifecycle<HashSet<CurrencyPair>>(SubscribeAllMEXCKLinesPairs, null, null);
    }

    /// <summary>
    /// The set-based subscribe delegate passed here is SubscribeAllAsterKLinesPairs. It is the set
    /// counterpart of SubscribeAsterWebSocket, which binds the per-pair Aster method.
    /// </summary>
    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeAsterWebSocket1()
    {
        return new SubscriptionLifecycle<HashSet<CurrencyPair>>(SubscribeAllAsterKLinesPairs, null, null);
    }
}
