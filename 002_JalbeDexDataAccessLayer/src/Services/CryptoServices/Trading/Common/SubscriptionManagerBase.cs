/*
 * Base class for exchange subscription managers, holding trading state shared with its subclasses.
 * The constructor unpacks a TradingInformationContainer into orders, positions, assets, pending
 * orders and the cumulative asset, which subclasses reach through protected properties. Subclasses
 * implement starting and stopping subscriptions and call FailedToSubscribeAfterReconnect to notify
 * SubscriptionClosed listeners.
 */
using System.Collections.Concurrent;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;

public abstract class SubscriptionManagerBase
{
	protected readonly ECC ECC;
	protected readonly ExchangeInfoService ExchangeInfoService;
	protected readonly Services.CryptoServices.Common.PriceUpdater PriceUpdater;
	protected readonly TradeSubServiceOperationsHelper TradeSubServiceOperationsHelper;

	private readonly TradingCollection<Order> _orders;
	private readonly TradingCollection<Position> _positions;
	private readonly AssetCollection _assets;
	/// <summary>
	/// Pending orders are grouped per currency pair, with one observable collection for each pair.
	/// </summary>
	private readonly ConcurrentDictionary<CurrencyPair, EnhancedObservableCollection<Order>> _pendingOrders;
	private readonly CumulativeAsset _cumulativeAsset;

	/// <summary>
	/// Backing delegate for SubscriptionClosed; it is null until the first handler is added.
	/// </summary>
	private Action<Exception>? _subscriptionClosed;

	protected readonly PFLock Lock = new(1, 1);

	/// <summary>
	/// The container is deconstructed in a fixed order: orders, positions, assets, pending orders,
	/// cumulative asset.
	/// </summary>
	protected SubscriptionManagerBase(ECC ecc, ExchangeInfoService exchangeInfoService, Services.CryptoServices.Common.PriceUpdater priceUpdater, TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper,
		TradingInformationContainer tradingInformationContainer)
	{
		ECC = ecc;
		ExchangeInfoService = exchangeInfoService;
		PriceUpdater = priceUpdater;
		TradeSubServiceOperationsHelper = tradeSubServiceOperationsHelper;

		(_orders, _positions, _assets, _pendingOrders, _cumulativeAsset) = tradingInformationContainer;
	}

	protected TradingCollection<Order> Orders => _orders;
	protected TradingCollection<Position> Positions => _positions;
	protected AssetCollection Assets => _assets;
	protected ConcurrentDictionary<CurrencyPair, EnhancedObservableCollection<Order>> PendingOrders => _pendingOrders;
	protected CumulativeAsset CumulativeAsset => _cumulativeAsset;
	public event Action<Exception>? SubscriptionClosed
	{
		add => _subscriptionClosed += value;
		remove => _subscriptionClosed -= value;
	}
	public abstract Task StartSubscriptionsAsync(ExchangeEnvironment environment);
	public abstract Task StopSubscriptionsAsync();

	/// <summary>
	/// The default does nothing, so subclasses override it only when they accept extra information.
	/// </summary>
	public virtual void SetAdditionalInformation<T>(T information) { }

	protected void FailedToSubscribeAfterReconnect(Exception exception)
	{
		// Every registered handler gets the exception; with no handlers the call does nothing.
		_subscriptionClosed?.Invoke(exception);
	}
}
