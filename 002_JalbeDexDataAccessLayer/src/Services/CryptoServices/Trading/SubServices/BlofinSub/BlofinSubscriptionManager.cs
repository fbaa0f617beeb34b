/*
 * Keeps BloFin futures balances, orders, trigger orders and positions in sync with the shared
 * trading containers by listening to the exchange's socket streams. StartSubscriptionsAsync tears
 * down any previous run, builds a fresh client pair for the chosen environment and starts one
 * SubscriptionLifecycle per stream. Each lifecycle calls back into a Subscribe method, which
 * registers one of the handlers below. The handlers resolve the symbol to a known futures currency
 * pair, skip unknown ones, then create, update or remove entries through the helper and the
 * base-class collections.
 */
using BloFin.Net.Clients;
using BloFin.Net.Enums;
using BloFin.Net.Interfaces.Clients;
using BloFin.Net.Objects.Models;
using CryptoExchange.Net.Objects.Sockets;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using Position = JalbeDex.ApplicationCore.Primitives.Models.Trading.Position;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BlofinSub;


public class BlofinSubscriptionManager : SubscriptionManagerBase
{
	/// <summary>
	/// Both clients stay null until StartSubscriptionsAsync assigns them, so the Subscribe methods
	/// depend on Start having run first.
	/// </summary>
	private IBloFinRestClient _restClient;
	private IBloFinSocketClient _socketClient;

	/// <summary>
	/// One lifecycle per stream; null means that stream is not running.
	/// </summary>
	private SubscriptionLifecycle _balanceLifecycle;
	private SubscriptionLifecycle _orderLifecycle;
	private SubscriptionLifecycle _triggerLifecycle;
	private SubscriptionLifecycle _positionLifecycle;

	public BlofinSubscriptionManager(
		ECC ecc,
		ExchangeInfoService exchangeInfoService,
		PriceUpdater priceUpdater,
		TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper,
		TradingInformationContainer tradingInformationContainer)
		: base(ecc, exchangeInfoService, priceUpdater, tradeSubServiceOperationsHelper, tradingInformationContainer)
	{
		_restClient = null;
		_socketClient = null;
	}

	public override async Task StartSubscriptionsAsync(ExchangeEnvironment environment)
	{
		// Runs before the lock is taken because StopSubscriptionsAsync acquires the same Lock
		// itself, so the call is not nested inside the held lock.
		await StopSubscriptionsAsync();

		using (await Lock.LockAsync())
		{
			(_restClient, _socketClient) = ECC.Blofin(ExchangeClientVariant.ApiKey, environment);

			// The third argument, FailedToSubscribeAfterReconnect, is passed to each lifecycle as
			// its callback for a failed resubscription after a reconnect.
			_balanceLifecycle = new SubscriptionLifecycle(SubscribeToBalanceUpdatesAsync, null, FailedToSubscribeAfterReconnect);
			_orderLifecycle = new SubscriptionLifecycle(SubscribeToOrderUpdatesAsync, null, FailedToSubscribeAfterReconnect);
			_triggerLifecycle = new SubscriptionLifecycle(SubscribeToTriggerOrderUpdatesAsync, null, FailedToSubscribeAfterReconnect);
			_positionLifecycle = new SubscriptionLifecycle(SubscribeToPositionUpdatesAsync, null, FailedToSubscribeAfterReconnect);

			// All four streams start concurrently. If any start throws, Task.WhenAll faults only
			// after every start has finished, and the lifecycle fields stay assigned so a later
			// Stop can still reach them.
			await Task.WhenAll(
				_balanceLifecycle.StartAsync(),
				_orderLifecycle.StartAsync(),
				_triggerLifecycle.StartAsync(),
				_positionLifecycle.StartAsync()
			);
		}
	}

	public override async Task StopSubscriptionsAsync()
	{
		using (await Lock.LockAsync())
		{
			// Each lifecycle is stopped and then nulled, so calling Stop twice or before any Start
			// is harmless and Start always builds fresh instances.
			if (_balanceLifecycle is not null)
			{
				await _balanceLifecycle.StopAsync();
				_balanceLifecycle = null;
			}

			if (_orderLifecycle is not null)
			{
				await _orderLifecycle.StopAsync();
				_orderLifecycle = null;
			}

			if (_triggerLifecycle is not null)
			{
				await _triggerLifecycle.StopAsync();
				_triggerLifecycle = null;
			}

			if (_positionLifecycle is not null)
			{
				await _positionLifecycle.StopAsync();
				_positionLifecycle = null;
			}
		}
	}

	private async Task<RenewableSubscription> SubscribeToBalanceUpdatesAsync(CancellationToken ct)
	{
		var subscription = await _socketClient
			.FuturesApi
			.SubscribeToBalanceUpdatesAsync(HandleBalances, ct);

		// A failed subscribe result throws here instead of wrapping an empty subscription, which
		// lets the lifecycle see the failure.
		ExchangeException.ThrowIfNotSuccess(subscription);

		return new RenewableSubscription(subscription.Data);
	}

	private async Task<RenewableSubscription> SubscribeToOrderUpdatesAsync(CancellationToken ct)
	{
		var subscription = await _socketClient
			.FuturesApi
			.SubscribeToOrderUpdatesAsync(HandleOrders, ct);

		ExchangeException.ThrowIfNotSuccess(subscription);

		return new RenewableSubscription(subscription.Data);
	}

	private async Task<RenewableSubscription> SubscribeToTriggerOrderUpdatesAsync(CancellationToken ct)
	{
		var subscription = await _socketClient
			.FuturesApi
			.SubscribeToTriggerOrderUpdatesAsync(HandleTriggerOrder, ct);

		ExchangeException.ThrowIfNotSuccess(subscription);

		return new RenewableSubscription(subscription.Data);
	}

	private async Task<RenewableSubscription> SubscribeToPositionUpdatesAsync(CancellationToken ct)
	{
		var subscription = await _socketClient
			.FuturesApi
			.SubscribeToPositionUpdatesAsync(HandlePositionUpdates, ct);

		ExchangeException.ThrowIfNotSuccess(subscription);

		return new RenewableSubscription(subscription.Data);
	}


	#region handlers

	private void HandleOrders(DataEvent<BloFinOrder[]> handler)
	{
		foreach (var orderData in handler.Data)
		{
			// Updates for symbols that have no known BloFin futures pair are dropped.
			var currencyPair = ExchangeInfoService.GetCurrencyPair(orderData.Symbol, CommonExchangeType.Blofin, MarketType.Futures);

			if (currencyPair is null)
			{
				continue;
			}

			var order = TradeSubServiceOperationsHelper.TryGetOrAddOrder(orderData, currencyPair);

			// Also drops entries whose resolved pair belongs to another exchange.
			if (order is null || order.CurrencyPair.ExchangeType != CommonExchangeType.Blofin)
			{
				continue;
			}

			// Status and fee are written before the switch, so every branch, including Live, keeps
			// them.
			order.OrderStatus = TradeMapper.ToCommon(orderData.Status);
			order.Fee = orderData.Fee;
			switch (orderData.Status)
			{
				case OrderStatus.Live:
					continue;
				case OrderStatus.PartiallyFilled:
					// A partial fill only changes the filled quantity and then republishes the
					// order.
					order.QuantityFilled = orderData.QuantityFilled;
					Orders.UpdateItem(order);
					continue;
				case OrderStatus.Filled:
					// Falls back to the creation time when the update carries no update time.
					order.FilledTime = orderData.UpdateTime ?? orderData.CreateTime;

					//the `Price` field contains the order's price, not the price at which it was executed.
					//therefore, we set this price to be the average price.
					if (orderData.AveragePrice.HasValue)
					{
						order.Price = orderData.AveragePrice.Value;
					}

					order.QuantityFilled = orderData.QuantityFilled;
					// A filled order is removed from tracking only after its final price and
					// quantity have been written.
					TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);
					continue;
				case OrderStatus.Canceled:
					TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);
					continue;
				default:
					continue;
			}
		}
	}

	/// <summary>
	/// Mirrors HandleOrders for take-profit and stop-loss orders, but keeps no fee or fill data.
	/// </summary>
	private void HandleTriggerOrder(DataEvent<BloFinAlgoOrderUpdate[]> handler)
	{
		foreach (var orderData in handler.Data)
		{
			var currencyPair = ExchangeInfoService.GetCurrencyPair(orderData.Symbol, CommonExchangeType.Blofin, MarketType.Futures);

			if (currencyPair is null)
			{
				continue;
			}

			var order = TradeSubServiceOperationsHelper.TryGetOrAddOrder(orderData, currencyPair);

			if (order is null || order.CurrencyPair.ExchangeType != CommonExchangeType.Blofin)
			{
				continue;
			}

			order.OrderStatus = TradeMapper.ToCommon(orderData.Status);
			switch (orderData.Status)
			{
				// Cancelled, Effective and Failed all end the trigger order's life, so each one
				// removes it.
				case TpSlOrderStatus.Cancelled:
				case TpSlOrderStatus.Effective:
				case TpSlOrderStatus.Failed:
					TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);
					continue;
				default:
					continue;
			}
		}
	}

	private void HandlePositionUpdates(DataEvent<BloFinPosition[]> handler)
	{
		foreach (var positionData in handler.Data)
		{
			var currencyPair = ExchangeInfoService.GetCurrencyPair(positionData.Symbol, CommonExchangeType.Blofin, MarketType.Futures);

			if (currencyPair is null)
			{
				continue;
			}

			// The mapped side is the key for matching an existing position on this pair, so long
			// and short positions on one symbol are tracked separately.
			var side = TradeMapper.ToCommon(positionData.PositionSide);

			Position GetConvertedPosition()
				=> TradeMapper.ToCommon(currencyPair, positionData);

			bool MatchingSide(Position position)
				=> position.Side == side;

			var matchingPosition = Positions.GetFirst(currencyPair, MatchingSide);

			// A zero size or a zero average price is treated as a closed position: the stored
			// match is removed and price updates for the pair stop.
			if (positionData.PositionSize == decimal.Zero || positionData.AveragePrice == decimal.Zero)
			{
				if (matchingPosition is not null)
				{
					TradeSubServiceOperationsHelper.TryRemovePosition(matchingPosition, currencyPair);

					PriceUpdater.StopUpdatingAsync(currencyPair);
				}

				continue;
			}

			if (matchingPosition is null)
			{
				// A new position is built by the converter only when no matching side exists yet.
				TradeSubServiceOperationsHelper.AddPosition(currencyPair, GetConvertedPosition);

				continue;
			}

			// The sign is negative for an explicit Short. For a side that is neither Short nor
			// Long, it follows the sign of the size; Long is always positive. Example: size -3
			// with neither side and ContractMultiplier 0.1 gives operation -1, so Quantity is -1 ×
			// 3 × 0.1 = -0.3.
			var operation = positionData.PositionSide == PositionSide.Short
				|| (positionData.PositionSide != PositionSide.Long && positionData.PositionSize < decimal.Zero) ? -1 : 1;

			matchingPosition.Quantity = operation * Math.Abs(positionData.PositionSize) * currencyPair.ContractMultiplier;
			matchingPosition.EntryPrice = positionData.AveragePrice;
			// A missing liquidation price is stored as zero.
			matchingPosition.LiquidationPrice = positionData.LiquidationPrice ?? decimal.Zero;
			matchingPosition.UnrealizedPnl = positionData.UnrealizedPnl;
			matchingPosition.MarginType = TradeMapper.ToCommon(positionData.MarginMode);
			matchingPosition.Leverage = positionData.Leverage;
			matchingPosition.Side = side;
			matchingPosition.MarketPrice = positionData.MarkPrice;
			Positions.UpdateItem(matchingPosition);
		}
	}

	private void HandleBalances(DataEvent<BloFinFuturesBalances> handler)
	{
		// Every asset detail in the futures balance update is upserted under a key made of the
		// exchange, the Futures account and the asset name.
		foreach (var balanceData in handler.Data.Details)
		{
			var key = new AssetKey(CommonExchangeType.Blofin, CommonAccountType.Futures, balanceData.Asset);
			Assets.AddOrUpdate(
				key,
				_ => new Asset()
				{
					ExchangeType = CommonExchangeType.Blofin,
					AccountType = key.AccountType,
					AssetName = key.AssetName,
					WalletBalance = balanceData.Balance,
					AvailableBalance = balanceData.Available,
					UnrealizedPnl = balanceData.UnrealizedPnl ?? decimal.Zero
				},
				(_, asset) =>
				{
					// An existing Asset is changed in place and returned, so holders of that
					// instance see the new balances.
					asset.WalletBalance = balanceData.Balance;
					asset.AvailableBalance = balanceData.Available;
					asset.UnrealizedPnl = balanceData.UnrealizedPnl ?? decimal.Zero;

					return asset;
				});
		}
	}

	#endregion
}
