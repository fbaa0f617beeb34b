/*
 * Connects to the Gate.io exchange to list spot and perpetual futures pairs, place orders, read
 * open and finished orders and positions, and cancel orders. Each public method creates its own
 * GateIoRestClient, sets it up with the stored credentials, calls the exchange, and maps the
 * replies through TradeMapper into common models wrapped in OperationResult. The order and
 * position readers look up every exchange symbol in ModernCurrencyPairs, and a symbol with no
 * matching pair there throws. Futures calls always use the "usdt" settle currency. The client is
 * disposed when each method ends.
 */
using GateIo.Net;
using GateIo.Net.Enums;
using GateIo.Net.Objects.Models;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Auth.Connection;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.GateSub;

/// <summary>
/// The primary-constructor credentials are used by every method, both to set up the client and to
/// pass ExchangeType into the mapper, so pairs and orders are tagged with the exchange type they
/// came from.
/// </summary>
public class GateTradeSubService(ApiCredentials apiCredentials) : TradeSubServiceBase
{
	/// <summary>
	/// Futures symbols are fetched and checked first, then spot symbols. If either set maps to no
	/// pairs, the call fails with CurrencyPairsNotFound, so a partial list is never returned.
	/// </summary>
	public override async Task<OperationResult<EnhancedObservableCollection<CurrencyPair>>> CreateCurrencyPairsAsync()
	{
		using var client = new GateIoRestClient();
		client.SetApiCredentials(apiCredentials.ToCryptoExchangeApiCredentials());

		// For every exchange type except EU, dual position mode is switched off (false) before the
		// symbols are read. The result of that call is ignored, so if it fails the pair listing
		// still goes ahead.
		if (apiCredentials.ExchangeType != ExchangeType.EU)
			await client.PerpetualFuturesApi.Account.SetPositionModeAsync(false);

		var futuresSymbols = await client.PerpetualFuturesApi.ExchangeData.GetSymbolsAsync();
		if (!futuresSymbols.Success || futuresSymbols.Data is null)
			return OperationResult<EnhancedObservableCollection<CurrencyPair>>.Fail(ExceptionMessage.CurrencyPairsNotFound);
		var futuresSymbolCurrencyPairs = futuresSymbols.Data.Select(symbol => TradeMapper.ToCommon(apiCredentials.ExchangeType, symbol)).ToArray();
		if (futuresSymbolCurrencyPairs.Length == 0)
			return OperationResult<EnhancedObservableCollection<CurrencyPair>>.Fail(ExceptionMessage.CurrencyPairsNotFound);

		var spotSymbols = await client.SpotApi.ExchangeData.GetSymbolsAsync();
		var spotSymbolCurrencyPairs = spotSymbols.Data.Select(symbol => TradeMapper.ToCommon(apiCredentials.ExchangeType, symbol)).ToArray();
		if (spotSymbolCurrencyPairs.Length == 0)
			return OperationResult<EnhancedObservableCollection<CurrencyPair>>.Fail(ExceptionMessage.CurrencyPairsNotFound);

		// The spread builds one collection with all spot pairs first, followed by all futures
		// pairs.
		return OperationResult<EnhancedObservableCollection<CurrencyPair>>.Success([.. spotSymbolCurrencyPairs, .. futuresSymbolCurrencyPairs]);
	}

	/// <summary>
	/// Changes the order it is given, setting its precisions and possibly its Leverage, before
	/// placing it. A zero PriceStopPrice means a market order, and any other value means a limit
	/// order at that price rounded to the pair's PriceStep. Spot and futures then take separate
	/// paths.
	/// </summary>
	public override async Task<OperationResult<Order>> CreateSwapOrderAsync(Order order)
	{
		using var client = new GateIoRestClient();
		client.SetApiCredentials(apiCredentials.ToCryptoExchangeApiCredentials());

		order.QuantityPrecision = order.CurrencyPair.BaseCurrency.Precision;
		order.PricePrecision = order.CurrencyPair.QuoteCurrency.Precision;

		var symbol = order.CurrencyPair.Symbol;
		var price = order.PriceStopPrice == 0 ? (decimal?)null : order.PriceStopPrice.RoundToNearestTick(order.CurrencyPair.PriceStep);
		var side = order.Side.ToApiOrderSide();
		// An order side that maps to NotSet, or a zero QuantityAsset, is rejected with
		// OrderNotFound before any request is sent.
		if (side == OrderSide.NotSet) return OperationResult<Order>.Fail(ExceptionMessage.OrderNotFound);

		var quantity = order.QuantityAsset;
		if (quantity == 0) return OperationResult<Order>.Fail(ExceptionMessage.OrderNotFound);
		if (order.CurrencyPair.MarketType == MarketType.Spot)
		{
			var isBuyOrder = order.Side == PositionSide.Buy;
			// Spot quantity is first rounded to the pair's QuantityStep.
			quantity = order.QuantityAsset.RoundToNearestStep(order.CurrencyPair.QuantityStep);

			// For a spot buy with a positive Total, the quantity becomes the smaller of Total and
			// the rounded quantity. For example, Total 0.1 and quantity 0.2 gives 0.1, while Total
			// 0 keeps 0.2. That value is then rounded against PriceStep with toUpper set.
			if (isBuyOrder)
				quantity = (order.Total > 0 ? Math.Min(order.Total, quantity) : quantity).RoundToNearestTick(order.CurrencyPair.PriceStep, toUpper: true);

			// The spot account order is GoodTillCanceled, and it is a Market order when price is
			// null or a Limit order otherwise.
			var response = await client.SpotApi.Trading.PlaceOrderAsync(
				symbol: symbol,
				side: side,
				type: price is null ? SpotOrderType.Market : SpotOrderType.Limit,
				quantity: quantity,
				price: price,
				timeInForce: TimeInForce.GoodTillCanceled,
				accountType: SpotAccountType.Spot);

			// TradeMapper.GetAsync receives the live client, and it is awaited here, before the
			// using scope disposes the client at method exit.
			return !response.Success || response.Data is null
				? OperationResult<Order>.Fail(ExceptionMessage.OrderNotFound)
				: OperationResult<Order>.Success(await TradeMapper.GetAsync(client, order.CurrencyPair, response.Data, apiCredentials.ExchangeType, CancellationToken.None));
		}
		else
		{
			// Leverage outside 1 to 125 is replaced with 1 on the caller's order. For example, 0
			// or 200 becomes 1, and 20 stays 20. If setting the leverage fails, the order is not
			// placed.
			if (order.Leverage is < 1 or > 125) order.Leverage = 1;
			var response = await client.PerpetualFuturesApi.Trading.SetLeverageAsync(contract: symbol, leverage: (decimal)order.Leverage);
			if (!response.Success || response.Data is null)
				return OperationResult<Order>.Fail(ExceptionMessage.OrderNotFound);

			// Futures quantity carries its direction in its sign, so a sell of 3 is sent as -3.
			quantity = order.QuantityAsset.RoundToNearestStep(order.CurrencyPair.QuantityStep);
			if (order.Side == PositionSide.Sell && quantity > 0)
				quantity = -quantity;

			// The cast to int drops any fraction toward zero, so 2.7 contracts are sent as 2 and
			// -2.7 as -2. reduceOnly is false, so the order may open or add to a position.
			var response2 = await client.PerpetualFuturesApi.Trading.PlaceOrderAsync(
				contract: symbol,
				orderType: price is null ? FuturesOrderType.Market : FuturesOrderType.Limit,
				price: price,
				quantity: (int)quantity,
				tif: TimeInForce.GoodTillCanceled,
				reduceOnly: false);

			// The futures reply is mapped with the synchronous ToCommon overload, and no further
			// exchange call is made.
			return !response2.Success || response2.Data is null
				? OperationResult<Order>.Fail(ExceptionMessage.OrderNotFound)
				: OperationResult<Order>.Success(TradeMapper.ToCommon(order.CurrencyPair, response2.Data));
		}
	}

	public override async Task<OperationResult<(List<Order> Orders, List<Order> StopLimitOrders, List<Order> StopLossOrders, List<Order> TrailingStopOrders, List<Order> TakeProfitOrders)>> GetOrdersAsync()
	{
		using var client = new GateIoRestClient();
		client.SetApiCredentials(apiCredentials.ToCryptoExchangeApiCredentials());

		// Open orders are fetched before closed ones, and the merged list keeps that order. The
		// four trigger lists come only from open orders. A failed request fails the whole call.
		var ordersOpen = await GetOpenOrdersAsync(client);
		var ordersClosed = await GetClosedOrdersAsync(client);
		// Both helpers return default, where all five lists are null, when any of their requests
		// comes back without data. This check turns that into a failed result.
		if (ordersOpen.Orders is null || ordersClosed.Orders is null)
			return OperationResult<(List<Order> Orders, List<Order> StopLimitOrders, List<Order> StopLossOrders, List<Order> TrailingStopOrders, List<Order> TakeProfitOrders)>.Fail(ExceptionMessage.OrderNotFound);
		var orders = new List<Order>(ordersOpen.Orders.Count + ordersClosed.Orders.Count);
		orders.AddRange(ordersOpen.Orders);
		orders.AddRange(ordersClosed.Orders);
		return OperationResult<(List<Order> Orders, List<Order> StopLimitOrders, List<Order> StopLossOrders, List<Order> TrailingStopOrders, List<Order> TakeProfitOrders)>.Success((orders, ordersOpen.StopLimitOrders, ordersOpen.StopLossOrders, ordersOpen.TrailingStopOrders, ordersOpen.TakeProfitOrders));
	}

	/// <summary>
	/// Sends six requests one after another: spot buys, spot sells, spot price-triggered orders,
	/// futures orders, and futures price-triggered orders, all with Status.Open. If any reply has
	/// null Data, the whole tuple is default. Regular spot and futures orders form Orders, and all
	/// triggered orders form StopLossOrders.
	/// </summary>
	private static async Task<(List<Order> Orders, List<Order> StopLimitOrders, List<Order> StopLossOrders, List<Order> TrailingStopOrders, List<Order> TakeProfitOrders)> GetOpenOrdersAsync(GateIoRestClient client, CancellationToken ct = default)
	{
		var spotOrders1 = await client.SpotApi.Trading.GetOrdersAsync(order_side: GateIo.Net.Enums.OrderSide.Buy, status: Status.Open, cancellationToken: ct);
		var spotOrders2 = await client.SpotApi.Trading.GetOrdersAsync(order_side: GateIo.Net.Enums.OrderSide.Sell, status: Status.Open, cancellationToken: ct);
		if (spotOrders1.Data is null || spotOrders2.Data is null) return default;
		// Buy and sell spot orders are requested separately and joined, buys first.
		var spotOrders = spotOrders1.Data.Concat(spotOrders2.Data);

		var spotPriceTriggeredOrders1 = await client.SpotApi.Trading.GetPriceTriggeredOrdersAsync(status: Status.Open, cancellationToken: ct);
		if (spotPriceTriggeredOrders1.Data is null) return default;
		var spotPriceTriggeredOrders = spotPriceTriggeredOrders1.Data;

		// One snapshot of ModernCurrencyPairs is shared by all four conversions, so every lookup
		// in this call sees the same pairs. Each order is matched by a linear search through that
		// list.
		var currencyPairs = ModernCurrencyPairs.ToList();
		var spotOrdersGrouped = ConvertOrders(spotOrders, currencyPairs).Values;
		var spotPriceTriggeredOrdersGrouped = ConvertOrders(spotPriceTriggeredOrders, currencyPairs).Values;

		var futuresOrders = await client.PerpetualFuturesApi.Trading.GetOrdersAsync(settle: "usdt", status: Status.Open, cancellationToken: ct);
		if (futuresOrders.Data is null) return default;
		var futuresOrdersGrouped = ConvertOrders(futuresOrders.Data, currencyPairs).Values;

		var futuresTriggeredOrders = await client.PerpetualFuturesApi.Trading.GetPriceTriggeredOrdersAsync(settle: "usdt", status: Status.Open, cancellationToken: ct);
		if (futuresTriggeredOrders.Data is null) return default;
		var futuresTriggeredOrdersGrouped = ConvertOrders(futuresTriggeredOrders.Data, currencyPairs).Values;

		// Each conversion groups orders by pair, and flattening the groups keeps the orders of one
		// pair next to each other.
		var allOrders = spotOrdersGrouped.Concat(futuresOrdersGrouped).SelectMany(e => e).ToList();
		// A predicate that is always false yields a new empty list. StopLimitOrders,
		// TrailingStopOrders and TakeProfitOrders are therefore always empty here.
		var stopLimitOrders = allOrders.Where(_ => false).ToList();
		// Every spot and futures price-triggered order is placed in StopLossOrders, whatever kind
		// of trigger it has.
		var stopLossOrders = spotPriceTriggeredOrdersGrouped.Concat(futuresTriggeredOrdersGrouped).SelectMany(e => e).ToList();
		var trailingStopOrders = allOrders.Where(_ => false).ToList();
		var takeProfitOrders = allOrders.Where(_ => false).ToList();

		return (allOrders, stopLimitOrders, stopLossOrders, trailingStopOrders, takeProfitOrders);
	}

	/// <summary>
	/// Follows the same sequence and null handling as GetOpenOrdersAsync but with Status.Finished.
	/// GetOrdersAsync uses only its Orders list.
	/// </summary>
	private static async Task<(List<Order> Orders, List<Order> StopLimitOrders, List<Order> StopLossOrders, List<Order> TrailingStopOrders, List<Order> TakeProfitOrders)> GetClosedOrdersAsync(GateIoRestClient client, CancellationToken ct = default)
	{
		var spotOrders1 = await client.SpotApi.Trading.GetOrdersAsync(order_side: GateIo.Net.Enums.OrderSide.Buy, status: Status.Finished, cancellationToken: ct);
		var spotOrders2 = await client.SpotApi.Trading.GetOrdersAsync(order_side: GateIo.Net.Enums.OrderSide.Sell, status: Status.Finished, cancellationToken: ct);
		if (spotOrders1.Data is null || spotOrders2.Data is null) return default;
		var spotOrders = spotOrders1.Data.Concat(spotOrders2.Data);

		var spotPriceTriggeredOrders1 = await client.SpotApi.Trading.GetPriceTriggeredOrdersAsync(status: Status.Finished, cancellationToken: ct);
		if (spotPriceTriggeredOrders1.Data is null) return default;
		var spotPriceTriggeredOrders = spotPriceTriggeredOrders1.Data;

		var currencyPairs = ModernCurrencyPairs.ToList();
		var spotOrdersGrouped = ConvertOrders(spotOrders, currencyPairs).Values;
		var spotPriceTriggeredOrdersGrouped = ConvertOrders(spotPriceTriggeredOrders, currencyPairs).Values;

		var futuresOrders = await client.PerpetualFuturesApi.Trading.GetOrdersAsync(settle: "usdt", status: Status.Finished, cancellationToken: ct);
		if (futuresOrders.Data is null) return default;
		var futuresOrdersGrouped = ConvertOrders(futuresOrders.Data, currencyPairs).Values;

		var futuresTriggeredOrders = await client.PerpetualFuturesApi.Trading.GetPriceTriggeredOrdersAsync(settle: "usdt", status: Status.Finished, cancellationToken: ct);
		if (futuresTriggeredOrders.Data is null) return default;
		var futuresTriggeredOrdersGrouped = ConvertOrders(futuresTriggeredOrders.Data, currencyPairs).Values;

		var allOrders = spotOrdersGrouped.Concat(futuresOrdersGrouped).SelectMany(e => e).ToList();
		var stopLimitOrders = allOrders.Where(_ => false).ToList();
		var stopLossOrders = spotPriceTriggeredOrdersGrouped.Concat(futuresTriggeredOrdersGrouped).SelectMany(e => e).ToList();
		var trailingStopOrders = allOrders.Where(_ => false).ToList();
		var takeProfitOrders = allOrders.Where(_ => false).ToList();

		return (allOrders, stopLimitOrders, stopLossOrders, trailingStopOrders, takeProfitOrders);
	}

	/// <summary>
	/// Only futures positions are read. TotalUnrealizedPnL sums each position's UnrealizedPnl with
	/// null counted as 0, so 5, null and -2 give 3. TotalEquity is always 0.
	/// </summary>
	public override async Task<OperationResult<(List<Position> Positions, decimal TotalUnrealizedPnL, decimal TotalEquity)>> GetPositionsAsync()
	{
		using var client = new GateIoRestClient();
		client.SetApiCredentials(apiCredentials.ToCryptoExchangeApiCredentials());

		var positionsResponse = await client.PerpetualFuturesApi.Account.GetPositionsAsync();
		var positionsGrouped = ConvertPositions(positionsResponse.Data, ModernCurrencyPairs.ToList()).Values;

		var positions = positionsGrouped.SelectMany(positionArray => positionArray).ToList();
		return OperationResult<(List<Position> Positions, decimal TotalUnrealizedPnL, decimal TotalEquity)>.Success((positions, positions.Sum(p => p.UnrealizedPnl ?? 0), 0));
	}

	/// <summary>
	/// Runs four cancellation passes with one shared client and returns Success(true) if any pass
	/// reports a cancellation, otherwise Success(false). Spot and futures orders are told apart by
	/// whether the symbol ends with BtcWithDash or BtcWithUnderscore. Every Id must parse as a
	/// long, or long.Parse throws a FormatException.
	/// </summary>
	public override async Task<OperationResult<bool>> CancelOrdersAsync(IEnumerable<Order> orders)
	{
		using var client = new GateIoRestClient();
		client.SetApiCredentials(apiCredentials.ToCryptoExchangeApiCredentials());
		var allOrders = orders.ToList();

		var isCanceled = false;

		// The spot batch request is sent even when no order has the dash suffix.
		var ordersSpot = allOrders.Where(o => o.CurrencyPair.Symbol.EndsWith(ExceptionMessage.BtcWithDash));
		var batchOrdersRequests = ordersSpot.Select(o => new GateIoBatchCancelRequest { AccountType = SpotAccountType.Spot, Id = o.Id, Symbol = o.CurrencyPair.Symbol }).ToArray();
		var batchOrdersSpotResponse = await client.SpotApi.Trading.CancelOrdersAsync(batchOrdersRequests);
		// A batch counts as a cancellation only if it succeeded and returned at least one entry.
		if (batchOrdersSpotResponse is { Success: true, Data: not null } && batchOrdersSpotResponse.Data.Length > 0)
			isCanceled = true;

		// The `is StopLimit or StopLoss` pattern applies to Type alone, so this selects
		// dash-suffixed orders of either type. Their price-triggered cancellations run at the same
		// time through Task.WhenAll.
		var ordersCanceledStoploss = await Task.WhenAll(allOrders.Where(o => o.CurrencyPair.Symbol.EndsWith(ExceptionMessage.BtcWithDash) && o.Type is CommonOrderType.StopLimit or CommonOrderType.StopLoss)
			.Select(async order => await client.SpotApi.Trading.CancelPriceTriggeredOrderAsync(long.Parse(order.Id))));
		if (ordersCanceledStoploss.Any(d => d.Success && d.Data is not null) && !isCanceled)
			isCanceled = true;

		// The futures batch uses the "usdt" settle currency and numeric order ids.
		var ordersFutures = allOrders.Where(o => o.CurrencyPair.Symbol.EndsWith(ExceptionMessage.BtcWithUnderscore));
		var batchOrdersFutures = ordersFutures.Select(o => long.Parse(o.Id));
		var batchCanceledFutures = await client.PerpetualFuturesApi.Trading.CancelOrdersAsync("usdt", batchOrdersFutures);
		if (batchCanceledFutures is { Success: true, Data: not null } && batchCanceledFutures.Data.Length > 0 && !isCanceled)
			isCanceled = true;

		// This pass selects every StopLoss order whatever its symbol suffix, and cancels each one
		// as a futures price-triggered order.
		var ordersCanceledFuturesStoploss = await Task.WhenAll(allOrders.Where(o => o.Type is CommonOrderType.StopLoss)
			.Select(async order => await client.PerpetualFuturesApi.Trading.CancelPriceTriggeredOrderAsync(settle: "usdt", orderId: long.Parse(order.Id))));
		if (ordersCanceledFuturesStoploss.Any(d => d.Success && d.Data is not null) && !isCanceled)
			isCanceled = true;

		return OperationResult<bool>.Success(isCanceled);
	}

	/// <summary>
	/// First tries a regular cancel for the order's market type. Market types other than Spot and
	/// Futures throw NotImplementedException. A failed regular cancel falls back to a
	/// price-triggered cancel only for StopLimit or StopLoss orders whose symbol has the market's
	/// suffix.
	/// </summary>
	public override async Task<OperationResult<bool>> CancelOrderAsync(Order order)
	{
		using var client = new GateIoRestClient();
		client.SetApiCredentials(apiCredentials.ToCryptoExchangeApiCredentials());

		// Item1 holds whether the regular cancel succeeded, and Item2 holds whether the symbol
		// ends with the suffix for that market: BtcWithDash for spot, BtcWithUnderscore for
		// futures.
		var isCanceled = order.CurrencyPair.MarketType switch
		{
			MarketType.Spot => ((await client.SpotApi.Trading.CancelOrderAsync(order.CurrencyPair.Symbol, long.Parse(order.Id))).Success, order.CurrencyPair.Symbol.EndsWith(ExceptionMessage.BtcWithDash)),
			MarketType.Futures => ((await client.PerpetualFuturesApi.Trading.CancelOrderAsync("usdt", long.Parse(order.Id))).Success, order.CurrencyPair.Symbol.EndsWith(ExceptionMessage.BtcWithUnderscore)),
			_ => throw new NotImplementedException(ExceptionMessage.MarketTypeNotFound)
		};

		if (isCanceled.Item1)
			return OperationResult<bool>.Success(isCanceled.Item1);
		// When the regular cancel fails, orders that are neither StopLimit nor StopLoss fail with
		// OrderNotFound.
		if (order.Type is not (CommonOrderType.StopLimit or CommonOrderType.StopLoss))
			return OperationResult<bool>.Fail(ExceptionMessage.OrderNotFound);

		// Item1 is already false at this point, so this returns Success(false) for a trigger-type
		// order whose symbol lacks the market's suffix.
		if (isCanceled.Item1 || !isCanceled.Item2) return OperationResult<bool>.Success(isCanceled.Item1);

		// For example, a spot StopLoss whose symbol ends with BtcWithDash and whose regular cancel
		// failed reaches the spot price-triggered cancel, and that call's Success flag becomes the
		// result.
		if (order.CurrencyPair.MarketType == MarketType.Futures)
		{
			var canceled = (await client.PerpetualFuturesApi.Trading.CancelPriceTriggeredOrderAsync(settle: "usdt", orderId: long.Parse(order.Id))).Success;
			return OperationResult<bool>.Success(canceled);
		}
		else
		{
			var canceled = (await client.SpotApi.Trading.CancelPriceTriggeredOrderAsync(long.Parse(order.Id))).Success;
			return OperationResult<bool>.Success(canceled);
		}
	}

	/// <summary>
	/// Groups regular spot orders by the spot pair whose Symbol matches according to Str.Equals,
	/// then maps each group into a collection. An order with no matching pair throws
	/// NotImplementedException, which escapes the order readers. Empty input gives an empty
	/// dictionary.
	/// </summary>
	private static Dictionary<CurrencyPair, EnhancedObservableCollection<Order>> ConvertOrders(IEnumerable<GateIoOrder> orders, List<CurrencyPair> currencyPairs)
	{
		return orders.GroupBy(order => currencyPairs.FirstOrDefault(c => c.MarketType == MarketType.Spot
				&& Str.Equals(c.Symbol, order.Symbol)) ?? throw new NotImplementedException(ExceptionMessage.CurrencyPairsNotFound))
			.ToDictionary(orderGroup => orderGroup.Key, orderGroup => new EnhancedObservableCollection<Order>(orderGroup.Select(order => TradeMapper.ToCommon(orderGroup.Key, order))));
	}

	/// <summary>
	/// Does the same grouping for spot price-triggered orders, matching spot pairs by the trigger
	/// order's Symbol.
	/// </summary>
	private static Dictionary<CurrencyPair, EnhancedObservableCollection<Order>> ConvertOrders(IEnumerable<GateIoTriggerOrder> orders, List<CurrencyPair> currencyPairs)
	{
		return orders.GroupBy(order => currencyPairs.FirstOrDefault(c => c.MarketType == MarketType.Spot
				&& Str.Equals(c.Symbol, order.Symbol)) ?? throw new NotImplementedException(ExceptionMessage.CurrencyPairsNotFound))
			.ToDictionary(orderGroup => orderGroup.Key, orderGroup => new EnhancedObservableCollection<Order>(orderGroup.Select(order => TradeMapper.ToCommon(orderGroup.Key, order))));
	}

	/// <summary>
	/// Matches futures pairs by the perpetual order's Contract rather than Symbol.
	/// </summary>
	private static Dictionary<CurrencyPair, EnhancedObservableCollection<Order>> ConvertOrders(IEnumerable<GateIoPerpOrder> orders, List<CurrencyPair> currencyPairs)
	{
		return orders.GroupBy(order => currencyPairs.FirstOrDefault(c => c.MarketType == MarketType.Futures
				&& Str.Equals(c.Symbol, order.Contract)) ?? throw new NotImplementedException(ExceptionMessage.CurrencyPairsNotFound))
			.ToDictionary(orderGroup => orderGroup.Key, orderGroup => new EnhancedObservableCollection<Order>(orderGroup.Select(order => TradeMapper.ToCommon(orderGroup.Key, order))));
	}

	/// <summary>
	/// Futures trigger orders keep their contract inside the nested Order, and that contract is
	/// what is matched against futures pairs.
	/// </summary>
	private static Dictionary<CurrencyPair, EnhancedObservableCollection<Order>> ConvertOrders(IEnumerable<GateIoPerpTriggerOrder> orders, List<CurrencyPair> currencyPairs)
	{
		return orders.GroupBy(order => currencyPairs.FirstOrDefault(c => c.MarketType == MarketType.Futures
				&& Str.Equals(c.Symbol, order.Order.Contract)) ?? throw new NotImplementedException(ExceptionMessage.CurrencyPairsNotFound))
			.ToDictionary(orderGroup => orderGroup.Key, orderGroup => new EnhancedObservableCollection<Order>(orderGroup.Select(order => TradeMapper.ToCommon(orderGroup.Key, order))));
	}

	/// <summary>
	/// Positions with a null or zero EntryPrice or a zero Size are dropped before grouping, so an
	/// empty position with Size 0 never reaches the mapper. The remaining positions are grouped by
	/// futures pair matched on Contract, and a contract with no matching pair throws.
	/// </summary>
	private static Dictionary<CurrencyPair, EnhancedObservableCollection<Position>> ConvertPositions(IEnumerable<GateIoPosition> positions, List<CurrencyPair> currencyPairs)
	{
		return positions.Where(position => position.EntryPrice is not null
				&& position.EntryPrice != 0
				&& position.Size != 0)
			.GroupBy(position => currencyPairs.FirstOrDefault(c => c.MarketType == MarketType.Futures
				&& Str.Equals(c.Symbol, position.Contract)) ?? throw new NotImplementedException(ExceptionMessage.CurrencyPairsNotFound))
			.ToDictionary(positionGroup => positionGroup.Key, positionGroup => new EnhancedObservableCollection<Position>(positionGroup.Select(position => TradeMapper.ToCommon(positionGroup.Key, position))));
	}
}
