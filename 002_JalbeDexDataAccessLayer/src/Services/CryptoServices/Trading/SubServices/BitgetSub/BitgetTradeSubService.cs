/*
 * Builds the Bitget trade sub-service on the shared base services. On initialization it creates
 * API-key clients for the active Bitget key, loads balances, open orders and positions, and starts
 * live subscriptions. Without an active key, initialization returns before any client is created
 * or data loaded.
 */
using Bitget.Net.Interfaces.Clients;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BitgetSub;

/// <summary>
/// 비트겟 거래 서비스
/// </summary>
public sealed partial class BitgetTradeSubService
	: TradeSubServiceBase
{
	private readonly ExchangeEnvironment _bitgetEnvironment;

	/// <inheritdoc/>
	protected override CommonExchangeType ExchangeType =>
		CommonExchangeType.Bitget;

	/// <inheritdoc/>
	protected override ExchangeEnvironment SpecialEnvironment =>
		_bitgetEnvironment;

	/// <summary>
	/// Both clients are null from construction until InitializeService finds an active API key, and
	/// every exchange request in this class goes through _bitgetRestClient.
	/// </summary>
	private IBitgetRestClient _bitgetRestClient;
	private IBitgetSocketClient _bitgetSocketClient;

	/// <inheritdoc/>
	public BitgetTradeSubService(
		BitgetSubscriptionManager bitgetSubscriptionManager,
		TradingInformationContainer tradingInformationContainer,
		ECC ecc,
		ExchangeInfoService exchangeInfoService,
		SpotPositionsService spotPositionsService,
		PriceUpdater priceUpdater,
		ExchangeWarmUpService exchangeWarmUpService,
		ConnectionsConfigurationService connectionsConfigurationService,
		TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper,
		IHandlingNotificationManager notificationManager,
		ILogger<BitgetTradeSubService> logger) :
		base(
			bitgetSubscriptionManager,
			tradingInformationContainer,
			ecc,
			exchangeInfoService,
			spotPositionsService,
			priceUpdater,
			exchangeWarmUpService,
			connectionsConfigurationService,
			tradeSubServiceOperationsHelper,
			notificationManager,
			logger)
	{
		_bitgetRestClient = null;
		_bitgetSocketClient = null;
	}

	/// <inheritdoc/>
	protected override async Task InitializeService(
		CancellationToken ct)
	{
		// CleanAsync is awaited before anything else, including the API key check.
		await CleanAsync();

		var activeApiKey = ConnectionsConfigurationService
			.GetActiveApiKeyByExchangeType(CommonExchangeType.Bitget);

		if (activeApiKey == null)
			return;

		// ECC.Bitget returns a REST and a socket client for the key's environment, using the
		// API-key variant.
		var (restClient, socketClient) = ECC
			.Bitget(ExchangeClientVariant.ApiKey,
			activeApiKey.Environment);

		// 클라이언트 초기화
		_bitgetRestClient = restClient;
		_bitgetSocketClient = socketClient;

		// The six loaders start without being awaited, so they run concurrently while
		// subscriptions start, and any exception stays in its task until the WhenAll below.
		var spotBalanceTask = LoadSpotBalance();
		var spotOrderTask = LoadCurrentSpotOrder();
		var futuresBalanceTask = LoadFuturesBalance();
		var futuresOrderTask = LoadCurrentFuturesOrder();
		var futuresStopOrderTask = LoadCurrentFuturesStopOrder();
		var positionTask = LoadPositionList();

		// 구독 전담에게 구독 시작을 요청합니다.
		await SubscriptionManager.StartSubscriptionsAsync(
			activeApiKey.Environment);

		// Task.WhenAll waits for every loader and then rethrows a failure from any of them, so one
		// failing request fails initialization after the others have finished.
		await Task.WhenAll(
			spotBalanceTask,
			spotOrderTask,
			futuresBalanceTask,
			futuresOrderTask,
			futuresStopOrderTask,
			positionTask);
	}
}
