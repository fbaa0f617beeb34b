/*
 * Handles Bitget orders and leverage. Open spot, futures and trigger orders are loaded into the
 * shared Orders collection; orders are cancelled; market, limit, trigger and position
 * take-profit/stop-loss orders are placed; futures leverage is changed or read. Every request goes
 * through _bitgetRestClient, so InitializeService must have set it first. The loaders pass results
 * through ExchangeException before reading data. The other methods check result.Success themselves
 * and show a warning, or hand the result to TradeSubServiceOperationsHelper. Placements end in
 * TryGetOrAddOrder and single cancels in TryRemoveOrderIfSuccess, so local orders follow the
 * exchange's answers. Spot and futures pairs take separate API branches, chosen by the pair's
 * MarketType.
 */
using Bitget.Net.Enums;
using Bitget.Net.Enums.V2;
using Bitget.Net.Objects.Models.V2;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.ApplicationCore.Utilities.Mappings.BitgetMap;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BitgetSub;

/// <summary>
/// 비트겟 거래 서비스
/// </summary>
public sealed partial class BitgetTradeSubService
	: TradeSubServiceBase
{
	/// <summary>
	/// 현재 거래소 주문 조회(지정가)
	/// </summary>
	private async Task LoadCurrentSpotOrder()
	{
		// Only one request is made, so Task.WhenAll just waits for it and the second await reads
		// the finished result.
		var spotOpenOrdersTask = _bitgetRestClient.SpotApiV2.Trading
			.GetOpenOrdersAsync();

		await Task.WhenAll(spotOpenOrdersTask);

		var spotOpenOrdersResult = await spotOpenOrdersTask;

		ExchangeException.ThrowIfNotSuccess(spotOpenOrdersResult);

		var allExchangeCurrencyPairs = ExchangeInfoService
			.GetAllCurrencyPairs(ExchangeType);

		// Each order is grouped under the spot pair whose symbol matches. A symbol with no spot
		// pair throws InvalidOperationException before any order of this batch reaches Orders.
		var orders = spotOpenOrdersResult.Data
			.GroupBy(x => allExchangeCurrencyPairs
				.FirstOrDefault(y =>
					y.MarketType == MarketType.Spot &&
					Str.Equals(y.Symbol, x.Symbol))
				?? throw new InvalidOperationException())
			.ToDictionary(
				x => x.Key, 
				x => new EnhancedObservableCollection<Order>(
					x.Select(y => 
						BitgetTradeMapper.ToCommon(x.Key, y))));

		// The dictionary only fixes each order's pair during mapping; its values are appended to
		// Orders one group at a time.
		foreach (var (_, value) in orders)
			Orders.AddRange(value);
	}

	/// <summary>
	/// 현재 거래소 주문 조회(지정가)
	/// </summary>
	private async Task LoadCurrentFuturesOrder()
	{
		var allExchangeCurrencyPairs = ExchangeInfoService
			.GetAllCurrencyPairs(ExchangeType);

		// USDT-margined and coin-margined futures are separate product types, so both are queried
		// one after the other and their orders merged.
		var futuresOpenOrdersResult = await _bitgetRestClient.FuturesApiV2.Trading
			.GetOpenOrdersAsync(
				BitgetProductTypeV2.UsdtFutures);

		var futuresCoinOpenOrdersResult = await _bitgetRestClient.FuturesApiV2.Trading
			.GetOpenOrdersAsync(
				BitgetProductTypeV2.CoinFutures);

		// Both results pass through ExchangeException.ThrowIfAnyNotSuccess before Data is read. A
		// null Orders list then becomes empty, so a product type with no open orders adds nothing.
		ExchangeException.ThrowIfAnyNotSuccess(
			[futuresOpenOrdersResult, 
			futuresCoinOpenOrdersResult]);

		var usdtFuturesOpenOrders = futuresOpenOrdersResult.Data.Orders ?? [];
		var coinFuturesOpenOrders = futuresCoinOpenOrdersResult.Data.Orders ?? [];

		var orders = usdtFuturesOpenOrders
			.Concat(coinFuturesOpenOrders)
			.GroupBy(x =>
				allExchangeCurrencyPairs
				.FirstOrDefault(y =>
					y.MarketType == MarketType.Futures &&
					Str.Equals(y.Symbol, x.Symbol))
				?? throw new InvalidOperationException())
			.ToDictionary(
				x => x.Key,
				x => new EnhancedObservableCollection<Order>(
					x.Select(y =>
						BitgetTradeMapper.ToCommon(x.Key, y))));

		foreach (var (_, value) in orders)
			Orders.AddRange(value);
	}

	/// <summary>
	/// 현재 거래소 주문 조회(지정)
	/// </summary>
	private async Task LoadCurrentFuturesStopOrder()
	{
		var allExchangeCurrencyPairs = ExchangeInfoService
			.GetAllCurrencyPairs(ExchangeType);

		// Trigger orders are listed per product type and plan filter, so four requests cover
		// normal triggers and take-profit/stop-loss orders for USDT and coin futures.
		var futuresOpenTriggerOrdersResult = await _bitgetRestClient.FuturesApiV2.Trading
			.GetOpenTriggerOrdersAsync(
				BitgetProductTypeV2.UsdtFutures,
				TriggerPlanTypeFilter.Normal);

		var futuresOpenTriggerStopLossOrdersResult = await _bitgetRestClient.FuturesApiV2.Trading
			.GetOpenTriggerOrdersAsync(
				BitgetProductTypeV2.UsdtFutures,
				TriggerPlanTypeFilter.TakeProfitAndStopLoss);

		var futuresCoinOpenTriggerOrdersResult = await _bitgetRestClient.FuturesApiV2.Trading
			.GetOpenTriggerOrdersAsync(
				BitgetProductTypeV2.CoinFutures,
				TriggerPlanTypeFilter.Normal);

		var futuresCoinOpenTriggerStopLossOrdersResult = await _bitgetRestClient.FuturesApiV2.Trading
			.GetOpenTriggerOrdersAsync(
				BitgetProductTypeV2.CoinFutures,
				TriggerPlanTypeFilter.TakeProfitAndStopLoss);

		ExchangeException.ThrowIfAnyNotSuccess(
			[futuresOpenTriggerOrdersResult,
			futuresOpenTriggerStopLossOrdersResult,
			futuresCoinOpenTriggerOrdersResult,
			futuresCoinOpenTriggerStopLossOrdersResult]);

		// Data itself may be null here as well as its Orders list; either case contributes no
		// orders to the combined array.
		BitgetFuturesTriggerOrder[] allFuturesOpenTriggerOrders = [
			..futuresOpenTriggerOrdersResult.Data?.Orders ?? [],
			..futuresOpenTriggerStopLossOrdersResult.Data?.Orders ?? [],
			..futuresCoinOpenTriggerOrdersResult.Data?.Orders ?? [],
			..futuresCoinOpenTriggerStopLossOrdersResult.Data?.Orders ?? []
			];

		// Trigger orders are matched against futures pairs only, with the same
		// InvalidOperationException on an unknown symbol.
		var orders = allFuturesOpenTriggerOrders
			.GroupBy(x => allExchangeCurrencyPairs
			.FirstOrDefault(y =>
				y.MarketType == MarketType.Futures &&
				Str.Equals(y.Symbol, x.Symbol))
			?? throw new InvalidOperationException())
			.ToDictionary(
				x => x.Key,
				x => new EnhancedObservableCollection<Order>(
					x.Select(y =>
						BitgetTradeMapper.ToCommon(x.Key, y))));

		foreach (var (_, value) in orders)
			Orders.AddRange(value);
	}

	/// <inheritdoc/>
	public override async Task CancelOrders(CurrencyPair currencyPair, List<Order> orders)
	{
		// An empty list returns at once without contacting the exchange. Otherwise every order is
		// cancelled concurrently through CancelOrder, which chooses the API from the order's own
		// pair.
		if (orders.Count == 0)
			return;

		await Task.WhenAll(
			orders.Select(CancelOrder));
	}

	/// <inheritdoc/>
	public override async Task CancelOrders(CurrencyPair currencyPair)
	{
		// 오류 주문이 생길 수 있으므로 로컬 보유인지에 상관없이 모든 주문 취소
		if (currencyPair.MarketType == MarketType.Spot)
		{
			// For spot the pair is cleared on the exchange by symbol: one call for regular orders
			// and one for trigger orders. The second runs even if the first fails, and the local
			// Orders collection is not changed here.
			var result = await _bitgetRestClient.SpotApiV2.Trading
				.CancelOrderAsync(currencyPair.Symbol);

			var spotStopresult = await _bitgetRestClient.SpotApiV2.Trading
				.CancelAllTriggerOrdersAsync([currencyPair.Symbol]);

			if (!result.Success)
				NotificationManager.ShowNotification(result.Error, null, NotificationType.Warning);

			if (!spotStopresult.Success)
				NotificationManager.ShowNotification(spotStopresult.Error, null, NotificationType.Warning);
		}
		else
		{
			// Futures path cancels the orders of this pair held locally, one at a time.
			var orders = Orders.GetItems(currencyPair);

			foreach (var order in orders)
				await CancelOrder(order);
		}
	}

	/// <inheritdoc/>
	public override async Task CancelAllOrders()
	{
		// Only orders of Bitget pairs are taken from the shared Orders collection, and each cancel
		// is awaited before the next starts.
		var orders = Orders.GetItems(x => x.CurrencyPair.ExchangeType == CommonExchangeType.Bitget);

		foreach (var order in orders)
			await CancelOrder(order);
	}

	/// <summary>
	/// 단일 주문 취소
	/// </summary>
	/// <param name="order">주문 객체</param>
	private async Task CancelOrder(Order order)
	{
		var orderPair = order.CurrencyPair;
		// The pair decides between spot and futures, and IsStopOrder decides between regular and
		// trigger endpoints, giving four cancel paths. Each path passes its result to
		// TryRemoveOrderIfSuccess instead of notifying here.
		var isStopOrder = order.IsStopOrder();

		if (orderPair.MarketType == MarketType.Spot)
		{
			if (isStopOrder)
			{
				// Spot trigger orders are cancelled by id alone, while regular spot orders need
				// the symbol as well.
				var result = await _bitgetRestClient.SpotApiV2.Trading
					.CancelTriggerOrderAsync(order.Id);

				TradeSubServiceOperationsHelper
					.TryRemoveOrderIfSuccess(order, orderPair, result);
			}
			else
			{
				var result = await _bitgetRestClient.SpotApiV2.Trading
					.CancelOrderAsync(
						symbol: order.CurrencyPair.Symbol,
						orderId: order.Id);

				TradeSubServiceOperationsHelper
					.TryRemoveOrderIfSuccess(order, orderPair, result);
			}
		}
		else
		{
			if (isStopOrder)
			{
				// Futures trigger cancels need the plan type, which BitgetTradeMapper derives from
				// the order's type. They take a list of requests, here holding only this order's
				// id. The margin coin is the quote asset upper-cased, as in every futures call in
				// this class.
				var result = await _bitgetRestClient.FuturesApiV2.Trading
					.CancelTriggerOrdersAsync(
						productType: orderPair.GetBitgetProductType(),
						planType: BitgetTradeMapper.ToTriggerPlanTypeFilter(order.Type),
						symbol: order.CurrencyPair.Symbol,
						marginCoin: order.CurrencyPair.QuoteAsset.ToUpper(),
						orders:
						[
							new BitgetCancelOrderRequest()
							{
							OrderId = order.Id,
							}
						]);

				TradeSubServiceOperationsHelper
					.TryRemoveOrderIfSuccess(order, orderPair, result);
			}
			else
			{
				// Regular futures cancels name the product type and margin coin alongside symbol
				// and order id.
				var result = await _bitgetRestClient.FuturesApiV2.Trading
					.CancelOrderAsync(
						productType: orderPair.GetBitgetProductType(),
						symbol: order.CurrencyPair.Symbol,
						orderId: order.Id,
						marginCoin: order.CurrencyPair.QuoteAsset.ToUpper());

				TradeSubServiceOperationsHelper
					.TryRemoveOrderIfSuccess(order, orderPair, result);
			}
		}
	}

	/// <inheritdoc/>
	public override async Task PlaceOrder(
		CurrencyPair currencyPair,
		TradingUnitType unitType,
		TradingOperationType operationType,
		decimal orderQuantity,
		decimal orderPrice,
		decimal marketPrice,
		bool? reduceOnly = null,
		bool forceMarketOrder = false)
	{
		// ExchangeUtils.GetLotOrderQuantity first turns the requested amount into an order
		// quantity, using the unit type, both prices and forceMarketOrder.
		orderQuantity = ExchangeUtils.GetLotOrderQuantity(
			currencyPair,
			operationType,
			unitType,
			orderQuantity,
			orderPrice,
			marketPrice,
			forceMarketOrder);

		// Buy maps to the buy side and every other operation type to sell.
		var side = operationType == TradingOperationType.Buy ?
			OrderSide.Buy :
			OrderSide.Sell;

		// forceMarketOrder sends a market order that uses marketPrice; otherwise a limit order is
		// placed at orderPrice.
		if (forceMarketOrder)
			await PlaceMarketOrder(
				currencyPair, orderQuantity, side, marketPrice, reduceOnly);
		else
			await PlaceLimitOrder(
				currencyPair, orderQuantity, orderPrice, side, reduceOnly);
	}

	/// <summary>
	/// 시장가 주문 진행
	/// </summary>
	///
	/// <param name="currencyPair">주문 정보</param>
	/// <param name="orderQuantity">수량</param>
	/// <param name="side">주문 방향(매수/매도)</param>
	/// <param name="marketPrice">거래 비용</param>
	/// <param name="reduceOnly">포지션 감소용 여부</param>
	private async Task PlaceMarketOrder(
		CurrencyPair currencyPair,
		decimal orderQuantity,
		OrderSide side,
		decimal marketPrice,
		bool? reduceOnly = null)
	{
		if (currencyPair.MarketType == MarketType.Spot)
		{
			if (side == OrderSide.Buy || currencyPair.LotQuantityPrecision != 0)
			{
				// Spot market buys are sent as a quote amount: quantity × price floored to quote
				// precision, e.g. 0.5 × 60000 = 30000. Sells stay in base units floored to lot
				// precision. A sell with lot precision 0 is sent unchanged.
				var qty = side == OrderSide.Buy ?
					(orderQuantity * marketPrice).TryFloorToPrecision(
						currencyPair.QuoteQuantityPrecision ?? currencyPair.PricePrecision) :
					orderQuantity.TryFloorToPrecision(
						currencyPair.LotQuantityPrecision);

				orderQuantity = qty;
			}

			// Spot market orders carry no price and no reduceOnly; a failed result shows a warning
			// and nothing is recorded locally.
			var result = await _bitgetRestClient.SpotApiV2.Trading.PlaceOrderAsync(
				symbol: currencyPair.Symbol,
				side: side,
				orderType: OrderType.Market,
				quantity: orderQuantity,
				timeInForce: TimeInForce.GoodTillCanceled);

			if (!result.Success)
			{
				NotificationManager.ShowNotification(result.Error, null, NotificationType.Warning);
				return;
			}

			// The successful result and its pair go to TryGetOrAddOrder, the same final step as
			// every placement path.
			TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, currencyPair);
		}
		else
		{
			// Futures market orders use cross margin and pass reduceOnly through, so ClosePosition
			// can send true while ReversePosition leaves it null. marketPrice only feeds the spot
			// quantity conversion above.
			var result = await _bitgetRestClient.FuturesApiV2.Trading
				.PlaceOrderAsync(
					productType: currencyPair.GetBitgetProductType(),
					symbol: currencyPair.Symbol,
					marginCoin: currencyPair.QuoteAsset.ToUpper(),
					side: side,
					orderType: OrderType.Market,
					marginMode: MarginMode.CrossMargin,
					quantity: orderQuantity,
					timeInForce: TimeInForce.GoodTillCanceled,
					reduceOnly: reduceOnly);

			if (!result.Success)
			{
				NotificationManager.ShowNotification(result.Error, null, NotificationType.Warning);
				return;
			}

			TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, currencyPair);
		}
	}

	/// <summary>
	/// 지정가 주문 진행
	/// </summary>
	///
	/// <param name="currencyPair">주문 정보</param>
	/// <param name="orderQuantity">수량</param>
	/// <param name="orderPrice">가격</param>
	/// <param name="side">주문 방향(매수/매도)</param>
	/// <param name="reduceOnly">포지션 감소용 여부</param>
	private async Task PlaceLimitOrder(
		CurrencyPair currencyPair,
		decimal orderQuantity,
		decimal orderPrice,
		OrderSide side,
		bool? reduceOnly = null)
	{
		if (currencyPair.MarketType == MarketType.Spot)
		{

			// Spot limit orders pass their arguments by position with orderPrice last, and the
			// quantity is sent as PlaceOrder computed it, with no further flooring.
			var result = await _bitgetRestClient.SpotApiV2.Trading
				.PlaceOrderAsync(
					currencyPair.Symbol,
					side,
					OrderType.Limit,
					orderQuantity,
					TimeInForce.GoodTillCanceled,
					orderPrice);

			if (!result.Success)
			{
				NotificationManager.ShowNotification(result.Error, null, NotificationType.Warning);
				return;
			}

			TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, currencyPair);
		}
		else
		{
			// Futures limit orders use cross margin, good-till-cancelled time in force and the
			// caller's reduceOnly.
			var result = await _bitgetRestClient.FuturesApiV2.Trading.PlaceOrderAsync(
					productType: currencyPair.GetBitgetProductType(),
					symbol: currencyPair.Symbol,
					marginCoin: currencyPair.QuoteAsset.ToUpper(),
					side: side,
					orderType: OrderType.Limit,
					marginMode: MarginMode.CrossMargin,
					quantity: orderQuantity,
					price: orderPrice,
					timeInForce: TimeInForce.GoodTillCanceled,
					reduceOnly: reduceOnly);

			if (!result.Success)
			{
				NotificationManager.ShowNotification(result.Error, null, NotificationType.Warning);
				return;
			}

			TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, currencyPair);
		}
	}


	/// <inheritdoc/>
	public override async Task PlaceStopOrder(
		CurrencyPair currencyPair,
		TradingUnitType unitType,
		TradingOperationType operationType,
		decimal orderQuantity,
		decimal stopPrice,
		decimal marketPrice,
		bool isLimit,
		decimal percentRange)
	{
		// Amounts not in lot units are turned into base quantity at the market price, e.g. 100 /
		// 50 = 2, rounded to lot precision.
		orderQuantity = (unitType == TradingUnitType.Lot) ?
			orderQuantity :
			Math.Round(orderQuantity / marketPrice, currencyPair.LotQuantityPrecision);

		// isLimit chooses between a trigger that places a limit order near stopPrice and one that
		// places a market order. Both are sent through the futures trading API with the pair's
		// product type.
		if (isLimit)
			await StopLmitOrder(
				currencyPair, unitType, operationType, orderQuantity, stopPrice, marketPrice, percentRange);
		else
			await StopMarketOrder(
				currencyPair, unitType, operationType, orderQuantity, stopPrice, marketPrice);
	}

	/// <summary>
	/// 지정 지정가 주문
	/// </summary>
	/// <param name="currencyPair">주문 통화 페어</param>
	/// <param name="unitType">단위(田, 金의 양)</param>
	/// <param name="operationType">주문 방식(매수, 매도)</param>
	/// <param name="orderQuantity">주문 수량</param>
	/// <param name="stopPrice">지정 금액</param>
	/// <param name="orderPrice">주문 금액</param>
	/// <param name="percentRange">지정 금액에서 퍼센트</param>
	private async Task StopLmitOrder(
		CurrencyPair currencyPair,
		TradingUnitType unitType, 
		TradingOperationType operationType,
		decimal orderQuantity,
		decimal stopPrice,
		decimal orderPrice,
		decimal percentRange)
	{
		var orderSide = operationType == TradingOperationType.Buy ? 
			OrderSide.Buy :
			OrderSide.Sell;

		// The limit price is moved by percentRange percent away from the trigger: a buy goes above
		// and a sell goes below. For example, stop 100 with 2% gives a buy at 102 and a sell at
		// 98.
		var percentRangeOrderPrice = stopPrice * percentRange / 100;

		var percentRangeStopPrice = stopPrice +
			(operationType == TradingOperationType.Buy ?
			percentRangeOrderPrice :
			-percentRangeOrderPrice);

		// The shifted price is rounded by Math.Round's default midpoint-to-even rule, to the
		// number of decimals TradeUtilities.GetPrecisionFraction returns for stopPrice.
		percentRangeStopPrice = Math.Round(
			percentRangeStopPrice,
			TradeUtilities.GetPrecisionFraction(stopPrice));

		// The trigger fires when the last traded price reaches stopPrice and then places a
		// cross-margin limit order at the shifted price.
		var resultSpotTrigger = await _bitgetRestClient.FuturesApiV2.Trading
			.PlaceTriggerOrderAsync(
				productType: currencyPair.GetBitgetProductType(),
				symbol: currencyPair.Symbol,
				marginCoin: currencyPair.QuoteAsset.ToUpper(),
				planType: TriggerPlanType.NormalTrigger,
				marginMode: MarginMode.CrossMargin,
				side: orderSide,
				orderType: OrderType.Limit,
				quantity: orderQuantity,
				triggerPrice: stopPrice,
				price: percentRangeStopPrice,
				triggerType: TriggerPriceType.LastPrice);

		if (!resultSpotTrigger.Success)
		{
			NotificationManager.ShowNotification(resultSpotTrigger.Error, null, NotificationType.Warning);
			return;
		}

		TradeSubServiceOperationsHelper.TryGetOrAddOrder(resultSpotTrigger, currencyPair);
	}

	/// <summary>
	/// 지정 시장가 주문
	/// </summary>
	/// <param name="currencyPair">주문 통화 페어</param>
	/// <param name="unitType">단위(田, 金의 양)</param>
	/// <param name="operationType">주문 방식(매수, 매도)</param>
	/// <param name="orderQuantity">주문 수량</param>
	/// <param name="stopPrice">지정 금액</param>
	/// <param name="orderPrice">주문 금액</param>
	private async Task StopMarketOrder(
		CurrencyPair currencyPair,
		TradingUnitType unitType,
		TradingOperationType operationType,
		decimal orderQuantity,
		decimal stopPrice,
		decimal orderPrice)
	{
		var orderSide = operationType == TradingOperationType.Buy ?
			OrderSide.Buy :
			OrderSide.Sell;

		// Same trigger as the limit variant, but with a market order, so no execution price is
		// sent.
		var result = await _bitgetRestClient.FuturesApiV2.Trading
			.PlaceTriggerOrderAsync(
				productType: currencyPair.GetBitgetProductType(),
				symbol: currencyPair.Symbol,
				marginCoin: currencyPair.QuoteAsset.ToUpper(),
				planType: TriggerPlanType.NormalTrigger,
				marginMode: MarginMode.CrossMargin,
				side: orderSide,
				orderType: OrderType.Market,
				quantity: orderQuantity,
				triggerPrice: stopPrice,
				triggerType: TriggerPriceType.LastPrice);

		if (!result.Success)
		{
			NotificationManager.ShowNotification(result.Error, null, NotificationType.Warning);
			return;
		}

		TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, currencyPair);
	}

	/// <inheritdoc/>
	public override async Task PlaceStopLossTakeProfit(
		CurrencyPair currencyPair,
		decimal targetPrice,
		decimal bestBidPrice,
		decimal bestAskPrice,
		bool shouldReopen)
	{
		// Take-profit and stop-loss are accepted only for futures pairs; other pairs get a warning
		// and nothing is sent.
		if (currencyPair.MarketType != MarketType.Futures)
		{
			NotificationManager.ShowNotification(
				Localize.Error,
				$"{ExchangeType} {Localize.SlTpNotSupported}",
				NotificationType.Warning);

			return;
		}

		// The first held position of the pair decides the direction; without one the user is
		// warned and nothing is placed.
		var openPosition = Positions.GetFirst(currencyPair);

		if (openPosition == null)
		{
			NotificationManager.ShowNotification(
				Localize.Error,
				Localize.SlTpBeforePosition,
				NotificationType.Warning);

			return;
		}

		// A target past the book on the profit side becomes a take-profit, and one past it on the
		// loss side a stop-loss. For a long with bid 99 and ask 101, target 105 is a take-profit,
		// 95 a stop-loss, and anything from 99 to 101 inclusive is rejected with a warning. A
		// short mirrors this: below the bid is take-profit, above the ask stop-loss.
		switch (openPosition.RealPositionSide)
		{
			case RealPositionSide.Long:
				{
					if (targetPrice > bestAskPrice)
					{
						await PlaceTakeProfitTrigger(currencyPair, openPosition, targetPrice, shouldReopen);
					}
					else if (targetPrice < bestBidPrice)
					{
						await PlaceStopLossTrigger(currencyPair, openPosition, targetPrice, shouldReopen);
					}
					else
					{
						NotificationManager.ShowNotification(
							Localize.Error,
							Localize.OppositePriceError,
							NotificationType.Warning);
					}
					break;
				}

			case RealPositionSide.Short:
				{
					if (targetPrice < bestBidPrice)
					{
						await PlaceTakeProfitTrigger(currencyPair, openPosition, targetPrice, shouldReopen);
					}
					else if (targetPrice > bestAskPrice)
					{
						await PlaceStopLossTrigger(currencyPair, openPosition, targetPrice, shouldReopen);
					}
					else
					{
						NotificationManager.ShowNotification(
							Localize.Error,
							Localize.OppositePriceError,
							NotificationType.Warning);
					}
					break;
				}

			// A position side other than long or short gets the same price warning.
			default:
				NotificationManager.ShowNotification(
					Localize.Error,
					Localize.OppositePriceError,
					NotificationType.Warning);
				break;
		}
	}

	/// <summary>
	/// 익절 주문 접수 트리거 방식
	/// </summary>
	/// <param name="currencyPair">통화쌍</param>
	/// <param name="position">포지션</param>
	/// <param name="price">가격</param>
	/// <param name="shouldReopen">기존 익절 주문 취소 후 재접수 여부</param>
	private async Task PlaceTakeProfitTrigger(
		CurrencyPair currencyPair, 
		Position position,
		decimal price, 
		bool shouldReopen)
	{
		// Only the first take-profit market order for the pair is looked up. With shouldReopen it
		// is cancelled, and awaited, before the new one is sent; otherwise it stays and another is
		// added.
		var existingOrder = Orders.GetFirst(currencyPair, x => x.Type == CommonOrderType.TakeProfitMarket);

		if (shouldReopen && existingOrder != null)
			await CancelOrder(existingOrder);

		// holdSide is Sell for a short and Buy for anything else, and the position's stored
		// Quantity is used as the order size.
		var holdSide = position.RealPositionSide == RealPositionSide.Short
			? OrderSide.Sell
			: OrderSide.Buy;

		// PositionTakeProfit triggers on the last traded price.
		var result = await _bitgetRestClient.FuturesApiV2.Trading
			.PlaceTpSlOrderAsync(
			productType: currencyPair.GetBitgetProductType(),
			symbol: currencyPair.Symbol,
			marginCoin: currencyPair.QuoteAsset.ToUpper(),
			planType: PlanType.PositionTakeProfit,
			triggerPrice: price,
			triggerType: TriggerPriceType.LastPrice,
			side: holdSide,
			quantity: position.Quantity);

		if (!result.Success)
		{
			NotificationManager.ShowNotification(
				result.Error,
				null,
				NotificationType.Warning);

			return;
		}

		TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, currencyPair);
	}

	/// <summary>
	/// 손절 주문 접수 트리거 방식
	/// </summary>
	/// <param name="currencyPair">통화쌍</param>
	/// <param name="position">포지션</param>
	/// <param name="price">가격</param>
	/// <param name="shouldReopen">기존 손절 주문 취소 후 재접수 여부</param>
	private async Task PlaceStopLossTrigger(
		CurrencyPair currencyPair,
		Position position,
		decimal price,
		bool shouldReopen)
	{
		// Same flow as the take-profit path, but it looks for a stop-loss market order and sends
		// PositionStopLoss.
		var existingOrder = Orders.GetFirst(currencyPair, x => x.Type == CommonOrderType.StopLossMarket);

		if (shouldReopen && existingOrder != null)
			await CancelOrder(existingOrder);

		var holdSide = position.RealPositionSide == RealPositionSide.Short
			? OrderSide.Sell
			: OrderSide.Buy;

		var result = await _bitgetRestClient.FuturesApiV2.Trading
			.PlaceTpSlOrderAsync(
			productType: currencyPair.GetBitgetProductType(),
			symbol: currencyPair.Symbol,
			marginCoin: currencyPair.QuoteAsset.ToUpper(),
			planType: PlanType.PositionStopLoss,
			triggerPrice: price,
			triggerType: TriggerPriceType.LastPrice,
			side: holdSide,
			quantity: position.Quantity
			);

		if (!result.Success)
		{
			NotificationManager.ShowNotification(
				result.Error,
				null,
				NotificationType.Warning);

			return;
		}

		TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, currencyPair);
	}

	/// <inheritdoc/>
	public override async Task ChangeLeverage(CurrencyPair currencyPair, int leverage)
	{
		// Leverage is changed only for futures pairs; for any other pair the call does nothing.
		// The pair's Leverage property is updated only after the exchange accepts the change, so a
		// failure keeps the old value and shows a warning.
		if (currencyPair.MarketType == MarketType.Futures)
		{
			var productType = currencyPair.GetBitgetProductType();
			var symbol = currencyPair.Symbol;
			var marginCoin = currencyPair.QuoteAsset.ToUpper();

			var result = await _bitgetRestClient.FuturesApiV2.Account
				.SetLeverageAsync(
				productType,
				symbol,
				marginCoin,
				leverage);

			if (!result.Success)
			{
				NotificationManager.ShowNotification(
					result.Error,
					null,
					NotificationType.Warning);
			}
			else
			{
				currencyPair.Leverage = leverage;
			}
		}
	}

	/// <inheritdoc/>
	public override async Task ClosePosition(CurrencyPair currencyPair)
	{
		// The first held position of the pair is closed; with none, a warning is shown and no
		// order is sent.
		var position = Positions.GetFirst(currencyPair);

		if (position == null)
		{
			NotificationManager.ShowNotification(
				Localize.Error,
				Localize.PositionNotHeld,
				NotificationType.Warning);

			return;
		}

		// The absolute size is sent on the opposite side as reduce-only, so the order can only
		// shrink the position. EntryPrice fills marketPrice, which PlaceMarketOrder uses only for
		// a spot buy's quote amount.
		var quantity = Math.Abs(position.Quantity);

		await PlaceMarketOrder(
			currencyPair, 
			quantity,
			position.RealPositionSide == RealPositionSide.Long ?
				OrderSide.Sell : 
				OrderSide.Buy, 
			position.EntryPrice,
			true);
	}

	/// <inheritdoc/>
	public override async Task ReversePosition(CurrencyPair currencyPair)
	{
		// Same lookup and warning as ClosePosition.
		var position = Positions.GetFirst(currencyPair);

		if (position == null)
		{
			NotificationManager.ShowNotification(
				Localize.Error,
				Localize.PositionNotHeld,
				NotificationType.Warning);

			return;
		}

		// 반대 포지션으로 전환하는 경우, 기존 수량에 2배수
		var quantity = Math.Abs(position.Quantity) * 2;

		// reduceOnly is left unset so the doubled order can pass through zero: a long of 3 gets a
		// sell of 6, closing 3 and opening a short of 3.
		await PlaceMarketOrder(
			currencyPair,
			quantity,
			position.RealPositionSide == RealPositionSide.Long ?
				OrderSide.Sell :
				OrderSide.Buy,
			position.EntryPrice);
	}

	/// <inheritdoc/>
	public override async Task RefreshLeverageAsync(CurrencyPair currencyPair)
	{
		// Returns early for non-futures pairs and when no Bitget API key is active.
		if (currencyPair.MarketType != MarketType.Futures)
			return;

		if (ConnectionsConfigurationService.GetActiveApiKeyByExchangeType(ExchangeType) == null)
			return;

		// Any exception in the request or the cast is swallowed, leaving the pair's Leverage as it
		// was.
		try
		{
			var productType = currencyPair.GetBitgetProductType();
			var symbol = currencyPair.Symbol;
			var marginCoin = currencyPair.QuoteAsset.ToUpper();

			// Leverage is read from the futures account balance for this symbol and margin coin; a
			// failed result returns silently.
			var result = await _bitgetRestClient.FuturesApiV2.Account
				.GetBalanceAsync(
					productType,
					symbol,
					marginCoin);

			if (!result.Success)
			{
				return;
			}

			// The cross-margin leverage is cast to int and applied only when present and greater
			// than zero.
			var leverage = (int?)result.Data?.CrossMarginLeverage;

			if (leverage != null && leverage > 0)
				currencyPair.Leverage = leverage.Value;
		}
		catch
		{
		}
	}
}
