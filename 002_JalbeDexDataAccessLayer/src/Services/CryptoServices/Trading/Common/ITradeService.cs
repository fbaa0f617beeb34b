/*
 * Trading operations on an exchange, mostly keyed by currency pair. They cover cancelling orders,
 * closing or reversing a position and changing leverage. They also place regular, stop and
 * trailing-stop orders as well as stop-loss and take-profit orders. Every method is asynchronous
 * and returns no result.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;

public interface ITradeService
{
    Task CancelOrders(CurrencyPair currencyPair, List<Order> orders);

    Task CancelOrders(CurrencyPair currencyPair);

    Task CancelAllOrders();

    Task ClosePosition(CurrencyPair currencyPair);

    Task ReversePosition(CurrencyPair currencyPair);

    Task ChangeLeverage(CurrencyPair currencyPair, int leverage);

    /// <summary>
    /// Takes a single target price plus the best bid and ask. The next method instead takes
    /// separate stop-loss and take-profit prices.
    /// </summary>
    Task PlaceStopLossTakeProfit(
        CurrencyPair currencyPair,
        decimal targetPrice,
        decimal bestBidPrice,
        decimal bestAskPrice,
        bool shouldReopen);

    Task PlaceStopLossAndTakeProfit(
        CurrencyPair currencyPair,
        decimal stopLossPrice,
        decimal takeProfitPrice,
        decimal bestBidPrice,
        decimal bestAskPrice);

    /// <summary>
    /// reduceOnly is a nullable bool, so callers may pass null as well as true or false.
    /// marketPrice is passed alongside the order price.
    /// </summary>
    Task PlaceOrder(
        CurrencyPair currencyPair,
        TradingUnitType unitType,
        TradingOperationType operationType,
        decimal orderQuantity,
        decimal orderPrice,
        decimal marketPrice,
        bool? reduceOnly,
        bool forceMarketOrder);

    /// <summary>
    /// isLimit selects a limit or market stop, and percentRange is passed with it.
    /// </summary>
    Task PlaceStopOrder(
        CurrencyPair currencyPair,
        TradingUnitType unitType,
        TradingOperationType operationType,
        decimal orderQuantity,
        decimal marketPrice,
        decimal stopPrice,
        bool isLimit,
        decimal percentRange);

    /// <summary>
    /// The callback rate is given in percent, alongside the current best bid and ask.
    /// </summary>
    Task PlaceTrailingStopOrder(
        CurrencyPair currencyPair,
        decimal callbackRatePercent,
        decimal bestBidPrice,
        decimal bestAskPrice,
        decimal? activationPrice = null);
}
