/*
 * Declares the service's dependencies and builds its exchange clients. The constructor asks ECC
 * for the price-updater variant of each exchange's REST and socket clients, with a null
 * environment. It keeps only the clients the funding code uses: socket only for Binance and MEXC,
 * REST and socket for Bybit, OKX, KuCoin, Gate.io and Bitget. MEXC REST snapshots instead get a
 * client from _ecc on each call. Also holds the per-exchange loop flags, the shared refresh tasks,
 * the 500 ms window constant and the notification timer.
 */
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Funding;

using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;
using Binance.Net.Interfaces.Clients;
using Bybit.Net.Interfaces.Clients;
using OKX.Net.Interfaces.Clients;
using Kucoin.Net.Interfaces.Clients;
using GateIo.Net.Interfaces.Clients;
using Bitget.Net.Interfaces.Clients;
using Mexc.Net.Interfaces.Clients;

public sealed partial class FundingService : IFundingService
{
    #region 필드

    #region 클라이언트
    /// <summary>
    /// Kept for the per-call MEXC REST client in HandleMexcFundingSubscriptionAsync.
    /// </summary>
    private readonly ECC _ecc;
    #endregion

    #region 의존성 서비스
    /// <summary>
    /// Maps exchange symbols and reference keys back to CurrencyPair objects for every handler and
    /// fetch.
    /// </summary>
    private readonly ExchangeInfoService _exchangeInfoService;
    #endregion

    #region 알림 및 로거
    /// <summary>
    /// Receives one Modified call per pair in each flushed batch.
    /// </summary>
    private readonly WatchlistNotifier _watchlistNotifier;
    private readonly ILogger<FundingService> _logger;
    #endregion

    #region 거래소 REST/소켓 클라이언트
    private readonly IBinanceSocketClient _binanceSocketClient;
    #endregion

    #region 거래소 REST/소켓 클라이언트
    private readonly IBybitRestClient _bybitRestClient;
    #endregion

    #region 거래소 REST/소켓 클라이언트
    private readonly IBybitSocketClient _bybitSocketClient;
    #endregion

    #region 거래소 REST/소켓 클라이언트
    private readonly IOKXRestClient _okxRestClient;
    #endregion

    #region 거래소 REST/소켓 클라이언트
    private readonly IOKXSocketClient _okxSocketClient;
    #endregion

    #region 거래소 REST/소켓 클라이언트
    private readonly Kucoin.Net.Interfaces.Clients.IKucoinRestClient _kucoinRestClient;
    #endregion

    #region 거래소 REST/소켓 클라이언트
    private readonly Kucoin.Net.Interfaces.Clients.IKucoinSocketClient _kucoinSocketClient;
    #endregion

    #region 거래소 REST/소켓 클라이언트
    private readonly IGateIoRestClient _gateIoRestClient;
    #endregion

    #region 거래소 REST/소켓 클라이언트
    private readonly IGateIoSocketClient _gateIoSocketClient;
    #endregion

    #region 거래소 REST/소켓 클라이언트
    private readonly IBitgetRestClient _bitgetRestClient;
    #endregion

    #region 거래소 REST/소켓 클라이언트
    private readonly IBitgetSocketClient _bitgetSocketClient;
    #endregion

    #region 거래소 REST/소켓 클라이언트
    private readonly IMexcSocketClient _mexcSocketClient;
    #endregion

    #region 상태 및 동기화
    /// <summary>
    /// Loop flags are read and written only under the matching loop lock objects.
    /// </summary>
    private bool _bybitLoopRunning;
    private bool _bitgetLoopRunning;
    private bool _gateIoLoopRunning;
    private bool _okxLoopRunning;
    /// <summary>
    /// In-flight refresh tasks, replaced only under the matching refresh locks; a completed task is
    /// replaced on the next request.
    /// </summary>
    private Task? _bybitRefreshTask;
    private Task? _bitgetRefreshTask;
    private Task? _gateIoRefreshTask;
    /// <summary>
    /// Batching window for watchlist notifications, which also caps every timer due time at 500 ms.
    /// </summary>
    private const int NotifierWindowMs = 500;
    /// <summary>
    /// One-shot timer, created and disposed only under _notifierLock.
    /// </summary>
    private System.Threading.Timer? _notifierTimer;
    #endregion

    #region 상태 및 동기화
    private bool _kucoinLoopRunning;
    private Task? _okxRefreshTask;
    #endregion

    #endregion

    public FundingService(ECC ecc, ExchangeInfoService exchangeInfoService, WatchlistNotifier watchlistNotifier, ILogger<FundingService> logger)
    {
        _ecc = ecc;
        _exchangeInfoService = exchangeInfoService;
        _watchlistNotifier = watchlistNotifier;
        _logger = logger;

        // The Binance REST client is not needed; only the socket client is kept.
        var (_, binanceSocketClient) = ecc.Binance(ExchangeClientVariant.PriceUpdater, null);
        _binanceSocketClient = binanceSocketClient;

        var (bybitRestClient, bybitSocketClient) = ecc.Bybit(ExchangeClientVariant.PriceUpdater, null);
        _bybitRestClient = bybitRestClient;
        _bybitSocketClient = bybitSocketClient;

        var (okxRestClient, okxSocketClient) = ecc.OKX(ExchangeClientVariant.PriceUpdater, null);
        _okxRestClient = okxRestClient;
        _okxSocketClient = okxSocketClient;

        var (kucoinRestClient, kucoinSocketClient) = ecc.Kucoin(ExchangeClientVariant.PriceUpdater, null);
        _kucoinRestClient = kucoinRestClient;
        _kucoinSocketClient = kucoinSocketClient;

        var (gateIoRestClient, gateIoSocketClient) = ecc.Gate(ExchangeClientVariant.PriceUpdater, null);
        _gateIoRestClient = gateIoRestClient;
        _gateIoSocketClient = gateIoSocketClient;

        var (bitgetRestClient, bitgetSocketClient) = ecc.Bitget(ExchangeClientVariant.PriceUpdater, null);
        _bitgetRestClient = bitgetRestClient;
        _bitgetSocketClient = bitgetSocketClient;

        // Only the MEXC socket client is kept from this call.
        var (_, mexcSocketClient) = ecc.Mexc(ExchangeClientVariant.PriceUpdater, null);
        _mexcSocketClient = mexcSocketClient;
    }
}
