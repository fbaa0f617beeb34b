/*
 * Wires up the price subscription service. Three injected services are stored, and a REST and
 * socket client pair is taken from ecc for each exchange. Four tables are then filled, keyed by
 * exchange and market type, with Spot and Futures for each of twelve exchanges. Two of these
 * tables map each key to a method that creates a subscription lifecycle: one for a single currency
 * pair and one for a set of pairs. The other two hold per-key watchlist batches and symbol limits.
 * Start is called last and not awaited, so every table is assigned before it begins.
 */
using Binance.Net.Interfaces.Clients;
using Bitget.Net.Interfaces.Clients;
using BingX.Net.Interfaces.Clients;
using Bybit.Net.Interfaces.Clients;
using GateIo.Net.Interfaces.Clients;
using HTX.Net.Interfaces.Clients;
using HyperLiquid.Net.Interfaces.Clients;
using Kucoin.Net.Interfaces.Clients;
using Mexc.Net.Interfaces.Clients;
using OKX.Net.Interfaces.Clients;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;
using System.Collections.Concurrent;
using System.Collections.Frozen;
using Upbit.Net.Interfaces.Clients;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common
{
	/// <summary>
	///     실시간 가격 업데이트 서비스
	/// </summary>
	public partial class PriceUpdater : IDisposable
	{
		#region 생성자

		/// <summary>
		///     기본 생성자
		/// </summary>
		public PriceUpdater(
			ExchangeInfoService exchangeInfoService,
			IHandlingNotificationManager notificationManager,
			WatchlistNotifier watchlistNotifier,
			ECC ecc)
		{
			// Field initializers such as cancellationTokenSource, subscriptionLock and the two
			// concurrent dictionaries run before this constructor body, so they already exist
			// here. Each exchange call below passes ExchangeClientVariant.PriceUpdater, and its
			// result is deconstructed into a REST field and a socket field. For Aster the REST
			// half goes to a discard, so only the Aster socket client is kept and there is no
			// Aster REST field.
			this.exchangeInfoService = exchangeInfoService;
			// None of the injected references is checked here. A null argument is stored as is and
			// only shows up when a later member dereferences it.
			this.notificationManager = notificationManager;
			// These assignments can run in any order. All of them, and the table setups below,
			// finish before the trailing Start call, which receives the token of the
			// field-initialized cancellationTokenSource. The task that Start returns is discarded,
			// so an exception stored in that task is not observed in this constructor.
			this.watchlistNotifier = watchlistNotifier;

			(this.binanceRestClient, this.binanceSocketClient) = ecc.Binance(ExchangeClientVariant.PriceUpdater);
			(this.bybitRestClient, this.bybitSocketClient) = ecc.Bybit(ExchangeClientVariant.PriceUpdater);
			(this.okxRestClient, this.okxSocketClient) = ecc.OKX(ExchangeClientVariant.PriceUpdater);
			(this.kucoinRestClient, this.kucoinSocketClient) = ecc.Kucoin(ExchangeClientVariant.PriceUpdater);
			(this.gateIoRestClient, this.gateIoSocketClient) = ecc.Gate(ExchangeClientVariant.PriceUpdater);
			(this.bitgetRestClient, this.bitgetSocketClient) = ecc.Bitget(ExchangeClientVariant.PriceUpdater);
			(this.mexcRestClient, this.mexcSocketClient) = ecc.Mexc(ExchangeClientVariant.PriceUpdater);
			(this.htxRestClient, this.htxSocketClient) = ecc.HTX(ExchangeClientVariant.PriceUpdater);
			(this.hyperLiquidRestClient, this.hyperLiquidSocketClient) = ecc.HyperLiquid(ExchangeClientVariant.PriceUpdater);
			(this.upbitRestClient, this.upbitSocketClient) = ecc.Upbit(ExchangeClientVariant.PriceUpdater);
			(this.bingXRestClient, this.bingXSocketClient) = ecc.BingX(ExchangeClientVariant.PriceUpdater);
			(_, this.asterSocketClient) = ecc.Aster(ExchangeClientVariant.PriceUpdater);

			// Each of the 24 keys starts with an empty list of batches. Each batch pairs a set of
			// currency pairs with the lifecycle created for that set. Because every key is present
			// from the start, indexing with any exchange and market pair listed here finds a list
			// instead of throwing KeyNotFoundException. A key left out of this initializer would
			// throw on the indexer. Unlike the two factory tables, this dictionary is not frozen,
			// so its entries can still be replaced after construction.
			this.watchlistBatches = new()
			{
				{ new(CommonExchangeType.Binance,     MarketType.Spot), [] },
				{ new(CommonExchangeType.Binance,     MarketType.Futures), [] },
				{ new(CommonExchangeType.Bybit,       MarketType.Spot), [] },
				{ new(CommonExchangeType.Bybit,       MarketType.Futures), [] },
				{ new(CommonExchangeType.OKX,         MarketType.Spot), [] },
				{ new(CommonExchangeType.OKX,         MarketType.Futures), [] },
				{ new(CommonExchangeType.Kucoin,      MarketType.Spot), [] },
				{ new(CommonExchangeType.Kucoin,      MarketType.Futures), [] },
				{ new(CommonExchangeType.Gate,        MarketType.Spot), [] },
				{ new(CommonExchangeType.Gate,        MarketType.Futures), [] },
				{ new(CommonExchangeType.Aster,       MarketType.Spot), [] },
				{ new(CommonExchangeType.Aster,       MarketType.Futures), [] },
				{ new(CommonExchangeType.Bitget,      MarketType.Spot), [] },
				{ new(CommonExchangeType.Bitget,      MarketType.Futures), [] },
				{ new(CommonExchangeType.Mexc,        MarketType.Spot), [] },
				{ new(CommonExchangeType.Mexc,        MarketType.Futures), [] },
				{ new(CommonExchangeType.HTX,         MarketType.Spot), [] },
				{ new(CommonExchangeType.HTX,         MarketType.Futures), [] },
				{ new(CommonExchangeType.HyperLiquid, MarketType.Spot), [] },
				{ new(CommonExchangeType.HyperLiquid, MarketType.Futures), [] },
				{ new(CommonExchangeType.Upbit,       MarketType.Spot), [] },
				{ new(CommonExchangeType.Upbit,       MarketType.Futures), [] },
				{ new(CommonExchangeType.BingX,       MarketType.Spot), [] },
				{ new(CommonExchangeType.BingX,       MarketType.Futures), [] }
			};

			// Each method group becomes a parameterless Func bound to this instance. Nothing is
			// subscribed here: a lifecycle is created only when one of these delegates is invoked
			// later. The collection initializer calls Add, so a duplicated key would throw
			// ArgumentException and abort the constructor. ToFrozenDictionary then copies the 24
			// entries into a read-only table optimized for lookups. After construction, the key
			// set cannot change, and an indexer lookup for an absent key throws.
			this.subscriptionFactories = new Dictionary<ExchangeMarketKey, Func<SubscriptionLifecycle<CurrencyPair>>>
			{
				{ new(CommonExchangeType.Binance,     MarketType.Spot), this.SubscribeBinanceSpot },
				{ new(CommonExchangeType.Binance,     MarketType.Futures), this.SubscribeBinanceFutures },
				{ new(CommonExchangeType.Bybit,       MarketType.Spot), this.SubscribeBybitSpot },
				{ new(CommonExchangeType.Bybit,       MarketType.Futures), this.SubscribeBybitFutures },
				{ new(CommonExchangeType.OKX,         MarketType.Spot), this.SubscribeOkxSpot },
				{ new(CommonExchangeType.OKX,         MarketType.Futures), this.SubscribeOkxFutures },
				{ new(CommonExchangeType.Kucoin,      MarketType.Spot), this.SubscribeKucoinSpot },
				{ new(CommonExchangeType.Kucoin,      MarketType.Futures), this.SubscribeKucoinFutures },
				{ new(CommonExchangeType.Gate,        MarketType.Spot), this.SubscribeGateSpot },
				{ new(CommonExchangeType.Gate,        MarketType.Futures), this.SubscribeGateFutures },
				{ new(CommonExchangeType.Aster,       MarketType.Spot), this.SubscribeAsterSpot },
				{ new(CommonExchangeType.Aster,       MarketType.Futures), this.SubscribeAsterFutures },
				{ new(CommonExchangeType.Bitget,      MarketType.Spot), this.SubscribeBitgetSpot },
				{ new(CommonExchangeType.Bitget,      MarketType.Futures), this.SubscribeBitgetFutures },
				{ new(CommonExchangeType.Mexc,        MarketType.Spot), this.SubscribeMexcSpot },
				{ new(CommonExchangeType.Mexc,        MarketType.Futures), this.SubscribeMexcFutures },
				{ new(CommonExchangeType.HTX,         MarketType.Spot), this.SubscribeHtxSpot },
				{ new(CommonExchangeType.HTX,         MarketType.Futures), this.SubscribeHtxFutures },
				{ new(CommonExchangeType.HyperLiquid, MarketType.Spot), this.SubscribeHyperLiquidSpot },
				{ new(CommonExchangeType.HyperLiquid, MarketType.Futures), this.SubscribeHyperLiquidFutures },
				{ new(CommonExchangeType.Upbit,       MarketType.Spot), this.SubscribeUpbitSpot },
				{ new(CommonExchangeType.Upbit,       MarketType.Futures), this.SubscribeUpbitFutures },
				{ new(CommonExchangeType.BingX,       MarketType.Spot), this.SubscribeBingXSpot },
				{ new(CommonExchangeType.BingX,       MarketType.Futures), this.SubscribeBingXFutures }
			}.ToFrozenDictionary();

			// This table uses the same 24 keys as the single-pair table. Here each factory returns
			// a lifecycle over a HashSet of currency pairs, the same type stored as the second
			// item of every watchlistBatches tuple. The key sets of all four tables are kept in
			// step by hand. Adding an exchange or market therefore means adding an entry here, in
			// the single-pair factories, in watchlistBatches and in maxSymbolsPerEndpoint;
			// otherwise a lookup for the new key throws.
			this.watchlistSubscriptionFactories = new Dictionary<ExchangeMarketKey, Func<SubscriptionLifecycle<HashSet<CurrencyPair>>>>
			{
				{ new(CommonExchangeType.Binance,     MarketType.Spot), this.SubscribeBinanceSpotWatchlist },
				{ new(CommonExchangeType.Binance,     MarketType.Futures), this.SubscribeBinanceFuturesWatchlist },
				{ new(CommonExchangeType.Bybit,       MarketType.Spot), this.SubscribeBybitSpotWatchlist },
				{ new(CommonExchangeType.Bybit,       MarketType.Futures), this.SubscribeBybitFuturesWatchlist },
				{ new(CommonExchangeType.OKX,         MarketType.Spot), this.SubscribeOkxSpotWatchlist },
				{ new(CommonExchangeType.OKX,         MarketType.Futures), this.SubscribeOkxFuturesWatchlist },
				{ new(CommonExchangeType.Kucoin,      MarketType.Spot), this.SubscribeKucoinSpotWatchlist },
				{ new(CommonExchangeType.Kucoin,      MarketType.Futures), this.SubscribeKucoinFuturesWatchlist },
				{ new(CommonExchangeType.Gate,        MarketType.Spot), this.SubscribeGateSpotWatchlist },
				{ new(CommonExchangeType.Gate,        MarketType.Futures), this.SubscribeGateFuturesWatchlist },
				{ new(CommonExchangeType.Aster,       MarketType.Spot), this.SubscribeAsterSpotWatchlist },
				{ new(CommonExchangeType.Aster,       MarketType.Futures), this.SubscribeAsterFuturesWatchlist },
				{ new(CommonExchangeType.Bitget,      MarketType.Spot), this.SubscribeBitgetSpotWatchlist },
				{ new(CommonExchangeType.Bitget,      MarketType.Futures), this.SubscribeBitgetFuturesWatchlist },
				{ new(CommonExchangeType.Mexc,        MarketType.Spot), this.SubscribeMexcSpotWatchlist },
				{ new(CommonExchangeType.Mexc,        MarketType.Futures), this.SubscribeMexcFuturesWatchlist },
				{ new(CommonExchangeType.HTX,         MarketType.Spot), this.SubscribeHtxSpotWatchlist },
				{ new(CommonExchangeType.HTX,         MarketType.Futures), this.SubscribeHtxFuturesWatchlist },
				{ new(CommonExchangeType.HyperLiquid, MarketType.Spot), this.SubscribeHyperLiquidSpotWatchlist },
				{ new(CommonExchangeType.HyperLiquid, MarketType.Futures), this.SubscribeHyperLiquidFuturesWatchlist },
				{ new(CommonExchangeType.Upbit,       MarketType.Spot), this.SubscribeUpbitSpotWatchlist },
				{ new(CommonExchangeType.Upbit,       MarketType.Futures), this.SubscribeUpbitFuturesWatchlist },
				{ new(CommonExchangeType.BingX,       MarketType.Spot), this.SubscribeBingXSpotWatchlist },
				{ new(CommonExchangeType.BingX,       MarketType.Futures), this.SubscribeBingXFuturesWatchlist }
			}.ToFrozenDictionary();

			// Per-key symbol limits range from 10 for Bybit Spot and 20 for Bitget Spot, through
			// 64 and 200 for Binance Futures, up to 2048 for most later exchanges. Read as a cap
			// on symbols per subscription, 130 Binance Spot symbols at a limit of 64 need at least
			// three groups, such as 64, 64 and 2. The same 130 symbols fit in one group for Mexc
			// Spot at 2048. This dictionary is mutable, not frozen, and an indexer lookup for a
			// key absent here would throw.
			this.maxSymbolsPerEndpoint = new()
			{
				{ new(CommonExchangeType.Binance,     MarketType.Spot), 64},
				{ new(CommonExchangeType.Binance,     MarketType.Futures), 200 },
				{ new(CommonExchangeType.Bybit,       MarketType.Spot), 10 },
				{ new(CommonExchangeType.Bybit,       MarketType.Futures), 64 },
				{ new(CommonExchangeType.OKX,         MarketType.Spot), 64 },
				{ new(CommonExchangeType.OKX,         MarketType.Futures), 64 },
				{ new(CommonExchangeType.Kucoin,      MarketType.Spot), 64 },
				{ new(CommonExchangeType.Kucoin,      MarketType.Futures), 64 },
				{ new(CommonExchangeType.Gate,        MarketType.Spot), 64  },
				{ new(CommonExchangeType.Gate,        MarketType.Futures), 64 },
				{ new(CommonExchangeType.Aster,       MarketType.Spot), 64 },
				{ new(CommonExchangeType.Aster,       MarketType.Futures), 64 },
				{ new(CommonExchangeType.Bitget,      MarketType.Spot), 20 },
				{ new(CommonExchangeType.Bitget,      MarketType.Futures), 2048 },
				{ new(CommonExchangeType.Mexc,        MarketType.Spot), 2048 },
				{ new(CommonExchangeType.Mexc,        MarketType.Futures), 2048 },
				{ new(CommonExchangeType.HTX,         MarketType.Spot), 2048 },
				{ new(CommonExchangeType.HTX,         MarketType.Futures), 2048 },
				{ new(CommonExchangeType.HyperLiquid, MarketType.Spot), 2048 },
				{ new(CommonExchangeType.HyperLiquid, MarketType.Futures), 2048 },
				{ new(CommonExchangeType.Upbit,       MarketType.Spot), 2048 },
				{ new(CommonExchangeType.Upbit,       MarketType.Futures), 2048 },
				{ new(CommonExchangeType.BingX,       MarketType.Spot), 2048 },
				{ new(CommonExchangeType.BingX,       MarketType.Futures), 2048 }
			};

			// 구독 시작
			_ = this.Start(this.cancellationTokenSource.Token);
		}

		#endregion 생성자

		#region 필드

		/// <summary>
		///     거래소 정보 서비스
		/// </summary>
		private readonly ExchangeInfoService exchangeInfoService;

		/// <summary>
		///     실시간 가격 메시지 처리
		/// </summary>
		private readonly IHandlingNotificationManager notificationManager;

		// 구독 중인 심볼별 파라미터 저장 (엔드포인트별)
		private readonly ConcurrentDictionary<CurrencyPair, MarketPriceSubscriptionParams> subscriptionParams = [];

		// 구독 상태 작업 저장 (엔드포인트별)
		private readonly ConcurrentDictionary<CurrencyPair, SubscriptionLifecycle<CurrencyPair>> subscriptionLifecycles = [];

		// 워치리스트 차트에서 구독할 심볼
		private readonly HashSet<CurrencyPair> watchlistSymbols = [];

		// 구독 프로세스 동기화를 위한 SemaphoreSlim
		private readonly SemaphoreSlim subscriptionLock = new(1);

		// 워치리스트 차트의 WebSocket 연결 관리
		private readonly WatchlistNotifier watchlistNotifier;

		// 구독 작업의 취소 토큰 소스
		private readonly CancellationTokenSource cancellationTokenSource = new();

		// Binance 소켓 클라이언트
		private readonly IBinanceSocketClient binanceSocketClient;

		// Bybit 소켓 클라이언트
		private readonly IBybitSocketClient bybitSocketClient;

		// OKX 소켓 클라이언트
		private readonly IOKXSocketClient okxSocketClient;

		// Kucoin 소켓 클라이언트
		private readonly IKucoinSocketClient kucoinSocketClient;

		// Gate.io 소켓 클라이언트
		private readonly IGateIoSocketClient gateIoSocketClient;

		// Bitget 소켓 클라이언트
		private readonly IBitgetSocketClient bitgetSocketClient;

		// Mexc 소켓 클라이언트
		private readonly IMexcSocketClient mexcSocketClient;

		// HTX 소켓 클라이언트
		private readonly IHTXSocketClient htxSocketClient;

		// HyperLiquid 소켓 클라이언트
		private readonly IHyperLiquidSocketClient hyperLiquidSocketClient;

		// Upbit 소켓 클라이언트
		private readonly IUpbitSocketClient upbitSocketClient;

		// BingX 소켓 클라이언트
		private readonly IBingXSocketClient bingXSocketClient;

		// Kucoin REST API 클라이언트
		private readonly IKucoinRestClient kucoinRestClient;

		// Gate.io REST API 클라이언트
		private readonly IGateIoRestClient gateIoRestClient;

		// Bitget REST API 클라이언트
		private readonly IBitgetRestClient bitgetRestClient;

		// Mexc REST API 클라이언트
		private readonly IMexcRestClient mexcRestClient;

		// HTX REST API 클라이언트
		private readonly IHTXRestClient htxRestClient;

		// HyperLiquid REST API 클라이언트
		private readonly IHyperLiquidRestClient hyperLiquidRestClient;

		// Upbit REST API 클라이언트
		private readonly IUpbitRestClient upbitRestClient;

		// BingX REST API 클라이언트
		private readonly IBingXRestClient bingXRestClient;

		// 엔드포인트별 배치 단위
		private readonly Dictionary<ExchangeMarketKey, List<(HashSet<CurrencyPair>, SubscriptionLifecycle<HashSet<CurrencyPair>>)>> watchlistBatches;

		// Binance API 클라이언트
		private readonly IBinanceRestClient binanceRestClient;

		// Bybit API 클라이언트
		private readonly IBybitRestClient bybitRestClient;

		// OKX API 클라이언트
		private readonly IOKXRestClient okxRestClient;

		// 구독 시작/중지 함수 딕셔너리
		private readonly FrozenDictionary<ExchangeMarketKey, Func<SubscriptionLifecycle<CurrencyPair>>> subscriptionFactories;

		// 워치리스트 구독 시작/중지 함수 딕셔너리
		private readonly FrozenDictionary<ExchangeMarketKey, Func<SubscriptionLifecycle<HashSet<CurrencyPair>>>> watchlistSubscriptionFactories;

		// 엔드포인트별 최대 구독 심볼 개수
		private readonly Dictionary<ExchangeMarketKey, int> maxSymbolsPerEndpoint;

		#endregion 필드
	}
}
