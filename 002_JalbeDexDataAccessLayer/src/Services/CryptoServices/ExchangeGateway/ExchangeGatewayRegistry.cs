/*
 * Keeps one gateway per exchange so callers can get an exchange's chart REST and socket clients by
 * exchange type. The constructor fills a concurrent dictionary with seventeen entries, each
 * holding a deferred factory rather than a built gateway. A gateway is built on the first Get for
 * its exchange and reused afterwards. Get must be called with exactly the client interface pair
 * used at registration for that exchange. RefreshClients on an entry affects only gateways that
 * have already been built.
 */
using System.Collections.Concurrent;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Proxy;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.DataAccessLayer.Factories;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using Aster.Net.Interfaces.Clients;
using BingX.Net.Interfaces.Clients;
using Binance.Net.Interfaces.Clients;
using Bitget.Net.Interfaces.Clients;
using Bybit.Net.Interfaces.Clients;
using CryptoExchange.Net.Interfaces.Clients;
using CryptoCom.Net.Interfaces.Clients;
using BloFin.Net.Interfaces.Clients;
using Coinbase.Net.Interfaces.Clients;
using GateIo.Net.Interfaces.Clients;
using HTX.Net.Interfaces.Clients;
using HyperLiquid.Net.Interfaces.Clients;
using Kucoin.Net.Interfaces.Clients;
using Kraken.Net.Interfaces.Clients;
using Mexc.Net.Interfaces.Clients;
using OKX.Net.Interfaces.Clients;
using Upbit.Net.Interfaces.Clients;
using BitMart.Net.Interfaces.Clients;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;

/// <summary>
/// In-memory registry of <see cref="IExchangeGateway{TRestClient,TSocketClient}"/> instances keyed by exchange.
/// NOTE:
/// - Implements <see cref="IExchangeGatewayRegistry"/>
/// - Registers one lazily created gateway per chart-based exchange, built on the
///   <see cref="ExchangeClientVariant.Chart"/> clients
/// </summary>
public sealed partial class ExchangeGatewayRegistry : IExchangeGatewayRegistry
{
    #region Types
    /// <summary>
    /// Non-generic base for <see cref="ExchangeGatewayRegistry"/> entries.
    /// This allows internal registry stuff to operate without reflection and more importantly,
    /// without per-exchange coupling.
    /// </summary>
    private abstract class ExchangeGatewayEntry
    {
        /// <summary>
        /// Lets code holding only the base type refresh a gateway's clients without knowing its
        /// client type arguments.
        /// </summary>
        public abstract void RefreshClients();
    }

    /// <summary>
    /// Typed default entry wrapping an <see cref="ExchangeGateway{TRestClient,TSocketClient}"/>,
    /// created lazily on first access.
    /// </summary>
    private sealed class TypedExchangeGatewayEntry<TRestClient, TSocketClient>(Func<ExchangeGateway<TRestClient,
        TSocketClient>> factory)
        : ExchangeGatewayEntry
        where TRestClient : class, IRestClient, IDisposable
        where TSocketClient : class, ISocketClient, IDisposable
    {
        /// <summary>
        /// Lazy with a plain delegate uses the default thread-safe mode, so concurrent first calls
        /// to Value run the factory once and share one gateway. If the factory throws, that
        /// exception is cached and rethrown on later reads.
        /// </summary>
        private readonly Lazy<ExchangeGateway<TRestClient, TSocketClient>> _lazy = new(factory);

        /// <summary>
        /// Reading this builds the gateway on first access, so any failure in its construction
        /// surfaces in the caller of Get.
        /// </summary>
        public ExchangeGateway<TRestClient, TSocketClient> Value => _lazy.Value;

        /// <summary>
        /// Skips entries that are not built yet, so a refresh never forces a gateway into
        /// existence. An unbuilt gateway gets its clients through its selectors when it is first
        /// created.
        /// </summary>
        public override void RefreshClients()
        {
            if (_lazy.IsValueCreated)
                ((IProxyRecreatable)_lazy.Value).RefreshClients();
        }
    }
    #endregion

    #region Fields
    /// <summary>
    /// Handed to every gateway when it is built; it is not read during registration itself.
    /// </summary>
    private readonly ConnectionsConfigurationService  _connections;
    /// <summary>
    /// Entries are stored under the base type so exchanges with different client types can share
    /// one dictionary, and Get recovers the concrete type with a pattern match.
    /// </summary>
    private readonly ConcurrentDictionary<CommonExchangeType, ExchangeGatewayEntry> _gateways = new();
    #endregion

    #region Events
    /// <inheritdoc/>
    public event Action<CommonExchangeType>? ChartClientsShouldReinitialize;
    #endregion

    #region .Ctors
    /// <summary>
    /// Registers the gateways of all chart-based exchanges; each gateway itself is created
    /// lazily on first request.
    /// </summary>
    public ExchangeGatewayRegistry(ExchangeClientFactory factory, ConnectionsConfigurationService connections,
        ECC ecc)
    {
        // Assigned before the Register calls because their factory lambdas capture this instance
        // and read the field later, when a gateway is first built.
        _connections = connections;

        // Each selector calls ecc afresh every time the gateway invokes it instead of capturing
        // one client now, so a gateway sees whatever ecc returns for the Chart variant at that
        // moment. Every exchange here passes the same predicate: the gateway may use the proxy
        // only when the mode is ProxyMode.Active.
        Register<IBinanceRestClient, IBinanceSocketClient>(CommonExchangeType.Binance,
            () => ecc.Binance(ExchangeClientVariant.Chart).Rest, () => ecc.Binance(ExchangeClientVariant.Chart).Socket,
            static mode => mode is ProxyMode.Active);
        Register<IBybitRestClient, IBybitSocketClient>(CommonExchangeType.Bybit,
            () => ecc.Bybit(ExchangeClientVariant.Chart).Rest, () => ecc.Bybit(ExchangeClientVariant.Chart).Socket,
            static mode => mode is ProxyMode.Active);
        Register<IBitgetRestClient, IBitgetSocketClient>(CommonExchangeType.Bitget,
            () => ecc.Bitget(ExchangeClientVariant.Chart).Rest, () => ecc.Bitget(ExchangeClientVariant.Chart).Socket,
            static mode => mode is ProxyMode.Active);
        Register<IOKXRestClient, IOKXSocketClient>(CommonExchangeType.OKX,
            () => ecc.OKX(ExchangeClientVariant.Chart).Rest, () => ecc.OKX(ExchangeClientVariant.Chart).Socket,
            static mode => mode is ProxyMode.Active);
        Register<IKucoinRestClient, IKucoinSocketClient>(CommonExchangeType.Kucoin,
            () => ecc.Kucoin(ExchangeClientVariant.Chart).Rest, () => ecc.Kucoin(ExchangeClientVariant.Chart).Socket,
            static mode => mode is ProxyMode.Active);
        Register<IGateIoRestClient, IGateIoSocketClient>(CommonExchangeType.Gate,
            () => ecc.Gate(ExchangeClientVariant.Chart).Rest, () => ecc.Gate(ExchangeClientVariant.Chart).Socket,
            static mode => mode is ProxyMode.Active);
        Register<IMexcRestClient, IMexcSocketClient>(CommonExchangeType.Mexc,
            () => ecc.Mexc(ExchangeClientVariant.Chart).Rest, () => ecc.Mexc(ExchangeClientVariant.Chart).Socket,
            static mode => mode is ProxyMode.Active);
        Register<IHTXRestClient, IHTXSocketClient>(CommonExchangeType.HTX,
            () => ecc.HTX(ExchangeClientVariant.Chart).Rest, () => ecc.HTX(ExchangeClientVariant.Chart).Socket,
            static mode => mode is ProxyMode.Active);
        Register<IHyperLiquidRestClient, IHyperLiquidSocketClient>(CommonExchangeType.HyperLiquid,
            () => ecc.HyperLiquid(ExchangeClientVariant.Chart).Rest,
            () => ecc.HyperLiquid(ExchangeClientVariant.Chart).Socket,
            static mode => mode is ProxyMode.Active);
        Register<IUpbitRestClient, IUpbitSocketClient>(CommonExchangeType.Upbit,
            () => ecc.Upbit(ExchangeClientVariant.Chart).Rest, () => ecc.Upbit(ExchangeClientVariant.Chart).Socket,
            static mode => mode is ProxyMode.Active);
        Register<IBingXRestClient, IBingXSocketClient>(CommonExchangeType.BingX,
            () => ecc.BingX(ExchangeClientVariant.Chart).Rest, () => ecc.BingX(ExchangeClientVariant.Chart).Socket,
            static mode => mode is ProxyMode.Active);
        Register<IAsterRestClient, IAsterSocketClient>(CommonExchangeType.Aster,
            () => ecc.Aster(ExchangeClientVariant.Chart).Rest, () => ecc.Aster(ExchangeClientVariant.Chart).Socket,
            static mode => mode is ProxyMode.Active);
        Register<IBitMartRestClient, IBitMartSocketClient>(CommonExchangeType.Bitmart,
            () => ecc.Bitmart(ExchangeClientVariant.Chart).Rest, () => ecc.Bitmart(ExchangeClientVariant.Chart).Socket,
            static mode => mode is ProxyMode.Active);
        Register<IBloFinRestClient, IBloFinSocketClient>(CommonExchangeType.Blofin,
            () => ecc.Blofin(ExchangeClientVariant.Chart).Rest, () => ecc.Blofin(ExchangeClientVariant.Chart).Socket,
            static mode => mode is ProxyMode.Active);
        Register<ICryptoComRestClient, ICryptoComSocketClient>(CommonExchangeType.CryptoCom,
            () => ecc.CryptoCom(ExchangeClientVariant.Chart).Rest,
            () => ecc.CryptoCom(ExchangeClientVariant.Chart).Socket,
            static mode => mode is ProxyMode.Active);
        Register<IKrakenRestClient, IKrakenSocketClient>(CommonExchangeType.Kraken,
            () => ecc.Kraken(ExchangeClientVariant.Chart).Rest, () => ecc.Kraken(ExchangeClientVariant.Chart).Socket,
            static mode => mode is ProxyMode.Active);
        Register<ICoinbaseRestClient, ICoinbaseSocketClient>(CommonExchangeType.Coinbase,
            () => ecc.Coinbase(ExchangeClientVariant.Chart).Rest,
            () => ecc.Coinbase(ExchangeClientVariant.Chart).Socket,
            static mode => mode is ProxyMode.Active);

        ecc.GlobalProxyChanged += _ => { };
    }
    #endregion

    #region Methods
    /// <inheritdoc/>
    public IExchangeGateway<TRestClient, TSocketClient> Get<TRestClient, TSocketClient>(CommonExchangeType exchangeType)
        where TRestClient : class, IRestClient, IDisposable
        where TSocketClient : class, ISocketClient, IDisposable
    {
        // An exchange type absent from the constructor's list gives a KeyNotFoundException here
        // rather than a null result.
        if (!_gateways.TryGetValue(exchangeType, out ExchangeGatewayEntry? entry))
            throw new KeyNotFoundException($"No exchange gateway registered for {exchangeType}");

        // The pattern match needs the exact type arguments used at registration, because the
        // generic entry class is not variant. For example, Get<IBybitRestClient,
        // IBybitSocketClient>(CommonExchangeType.Binance) finds the Binance entry, but that entry
        // was built with IBinanceRestClient and IBinanceSocketClient, so it lands in this branch
        // and throws.
        if (entry is not TypedExchangeGatewayEntry<TRestClient, TSocketClient> typed)
        {
            throw new InvalidOperationException(
                $"Gateway for {exchangeType} was not registered as {typeof(TRestClient).Name}/{typeof(TSocketClient).Name}.");
        }

        // The first successful call for an exchange builds its gateway. Later calls return that
        // same instance.
        return typed.Value;
    }

    /// <summary>
    /// Adds the lazily built gateway of one exchange; the gateway reads its clients through the
    /// given selectors and takes the proxy only in the modes proxyModeAllowed accepts.
    /// </summary>
    private void Register<TRestClient, TSocketClient>(CommonExchangeType exchangeType, Func<TRestClient> createRest,
        Func<TSocketClient> createSocket, Func<ProxyMode, bool> proxyModeAllowed)
        where TRestClient : class, IRestClient, IDisposable
        where TSocketClient : class, ISocketClient, IDisposable
        => _gateways[exchangeType] = new TypedExchangeGatewayEntry<TRestClient, TSocketClient>(
            () => new ExchangeGateway<TRestClient, TSocketClient>(_connections, exchangeType, createRest, createSocket,
                proxyModeAllowed));
    #endregion
}
