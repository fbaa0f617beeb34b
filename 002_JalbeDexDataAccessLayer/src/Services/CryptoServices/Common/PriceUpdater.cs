using System.Collections.Frozen;
using System.Collections.Generic;
using Binance.Net.Interfaces.Clients;
using Bitget.Net.Interfaces.Clients;
using Bybit.Net.Interfaces.Clients;
using Kucoin.Net.Interfaces.Clients;
using OKX.Net.Interfaces.Clients;
using GateIo.Net.Interfaces.Clients;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using BingX.Net.Interfaces.Clients;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;
using Mexc.Net.Interfaces.Clients;
using HTX.Net.Interfaces.Clients;
using HyperLiquid.Net.Interfaces.Clients;
using Upbit.Net.Interfaces.Clients;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common;

/// <summary>
/// Service for updating cryptocurrency prices from various exchanges
/// </summary>
public partial class PriceUpdater : IDisposable
{
    /// <summary>
    /// Collaborators that are set once and never replaced, because the fields are readonly.
    /// </summary>
    private readonly WatchlistNotifier _watchlistNotifier;
    private readonly ExchangeInfoService _exchangeInfoService;
    private readonly IHandlingNotificationManager _handlingNotificationManager;

    // REST and socket clients, one pair per exchange.
    private readonly IBinanceRestClient _binanceRestClient;
    /// <summary>
    /// The same exchange can have both a REST client and a socket client. Keep them in pairs when
    /// adding or removing an exchange.
    /// </summary>
    private readonly IBinanceSocketClient _binanceSocketClient;
    private readonly IBybitRestClient _bybitRestClient;
    private readonly IBybitSocketClient _bybitSocketClient;
    private readonly IOKXRestClient _okxRestClient;
    private readonly IOKXSocketClient _okxSocketClient;
    private readonly IKucoinRestClient _kucoinRestClient;
    private readonly IKucoinSocketClient _kucoinSocketClient;
    private readonly IGateIoRestClient _gateIoRestClient;
    private readonly IGateIoSocketClient _gateIoSocketClient;
    private readonly IBitgetRestClient _bitgetRestClient;
    private readonly IBitgetSocketClient _bitgetSocketClient;
    private readonly IMexcRestClient _mexcRestClient;
    private readonly IMexcSocketClient _mexcSocketClient;
    private readonly IHTXRestClient _htxRestClient;
    private readonly IHTXSocketClient _htxSocketClient;
    private readonly IHyperLiquidRestClient _hyperliquidRestClient;
    private readonly IHyperLiquidSocketClient _hyperliquidSocketClient;
    private readonly IUpbitRestClient _upbitRestClient;
    private readonly IUpbitSocketClient _upbitSocketClient;
    private readonly IBingXRestClient _bingxRestClient;
    private readonly IBingXSocketClient _bingxSocketClient;

    /// <summary>
    /// Grouped subscription entries. Each key maps to <c>(CurrencyPairSet, Lifecycle)</c> tuples.
    /// </summary>
    private readonly Dictionary<ExchangeMarketKey, List<(HashSet<CurrencyPair> Set, SubscriptionLifecycle<HashSet<CurrencyPair>> Lifecycle)>>
        onStartProcessedSpotPairs;

    /// <summary>
    /// Per exchange and market, a factory for the lifecycle of a subscription that covers one coin
    /// pair. Being frozen, the set of keys is fixed once built and cannot grow afterwards.
    /// </summary>
    private readonly FrozenDictionary<ExchangeMarketKey, Func<SubscriptionLifecycle<CurrencyPair>>> _disconnectSingle;
    /// <summary>
    /// Same as the single-pair map, but each lifecycle covers a whole set of pairs in one
    /// subscription, matching the tuples kept in onStartProcessedSpotPairs.
    /// </summary>
    private readonly FrozenDictionary<ExchangeMarketKey, Func<SubscriptionLifecycle<HashSet<CurrencyPair>>>> _disconnectGrouped;

    /// <summary>
    /// Holds one int per exchange and market key. A key appears only once, so storing again under
    /// the same key replaces the earlier value.
    /// </summary>
    private readonly Dictionary<ExchangeMarketKey, int> _grantedSocketIds = new();

    /// <summary>
    /// Event that is raised when a cryptocurrency price is updated
    /// </summary>
    public event Action<CurrencyPair, decimal>? MarketPriceUpdated;

}
