using GateIo.Net.Enums;
using GateIo.Net.Objects.Models;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using Microsoft.Extensions.Logging;
using CurrencyPair = JalbeDex.ApplicationCore.Primitives.Models.Chart.CurrencyPair;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.GateSub;

/// <summary>
/// The private half of the Gate sub-service: account, order and position loaders and the entry
/// orders GateTradeSubService.cs calls.
/// </summary>
public partial class GateTradeSubService
{
    /// <summary>The futures the service trades are USDT-settled.</summary>
    private const string SettlementAsset = GateSettlementAssets.Usdt;

    private sealed record GateSpotInfo(GateIoBalance[] Balances);

    /// <summary>
    /// Open orders of the unified account: spot (loan) orders and spot trigger orders, futures orders and futures trigger
    /// orders, and the orders already kept per pair for the spot and futures accounts and the futures stop orders.
    /// </summary>
    private sealed record GateOpenOrders(
        GateIoOrder[] OrderOrders,
        GateIoTriggerOrder[] TriggerOrders,
        GateIoPerpOrder[] PerpOrders,
        GateIoPerpTriggerOrder[] PerpTriggerOrders,
        Dictionary<CurrencyPair, EnhancedObservableCollection<Order>> SpotOrders,
        Dictionary<CurrencyPair, EnhancedObservableCollection<Order>> FuturesOrders,
        Dictionary<CurrencyPair, EnhancedObservableCollection<Order>> FuturesStopOrders);

    private sealed record GatePositions(Dictionary<CurrencyPair, EnhancedObservableCollection<Position>> FuturesPositions);

    private CurrencyPair GetSpotPair(string symbol) =>
        ExchangeInfoService.GetCurrencyPair(symbol, ExchangeType, MarketType.Spot)
        ?? throw new InvalidOperationException($"{ExchangeType} spot pair {symbol} is not in the exchange info cache");

    private CurrencyPair GetFuturesPair(string contract) =>
        ExchangeInfoService.GetCurrencyPair(contract, ExchangeType, MarketType.Futures)
        ?? throw new InvalidOperationException($"{ExchangeType} futures pair {contract} is not in the exchange info cache");

    /// <summary>
    /// Spot balances and the USDT- and BTC-settled futures accounts. Spot balances that fail to load
    /// are returned as null and logged; a futures account that fails throws. Both futures accounts
    /// are handed to the subscription manager, whose account streams are then opened with their user ids.
    /// </summary>
    private async Task<(GateSpotInfo? Spot, GateIoFuturesAccount[]? Futures)> GetInitialInfo(CancellationToken ct)
    {
        var restClient = _restClient!;
        var spotTask = restClient.SpotApi.Account.GetBalancesAsync(ct: ct);
        var usdtTask = restClient.PerpetualFuturesApi.Account.GetAccountAsync(GateSettlementAssets.Usdt, ct);
        var btcTask = restClient.PerpetualFuturesApi.Account.GetAccountAsync(GateSettlementAssets.Btc, ct);
        await Task.WhenAll(spotTask, usdtTask, btcTask);

        if (!spotTask.Result.Success)
        {
            Logger.LogWarning("Failed to load {ExchangeType} spot balances: {Error}", ExchangeType, spotTask.Result.Error?.Message);
        }

        ExchangeException.ThrowIfNotSuccess(usdtTask.Result);
        ExchangeException.ThrowIfNotSuccess(btcTask.Result);
        SubscriptionManager.SetAdditionalInformation(new GateSubscriptionManagerParams(usdtTask.Result.Data, btcTask.Result.Data));
        // The streams open in the active key's environment, as the other exchanges' sub-services start theirs.
        var apiKey = ConnectionsConfigurationService.GetActiveApiKeyByExchangeType(ExchangeType);
        if (apiKey is not null)
        {
            await SubscriptionManager.StartSubscriptionsAsync(apiKey.Environment);
        }

        return (spotTask.Result.Success ? new GateSpotInfo(spotTask.Result.Data) : null, [usdtTask.Result.Data, btcTask.Result.Data]);
    }

    /// <summary>
    /// Open spot orders, open futures orders and open futures trigger orders; the spot trigger orders and the
    /// already-kept orders start empty.
    /// </summary>
    private async Task<GateOpenOrders> GetOrders()
    {
        var restClient = _restClient!;
        var ordersTask = restClient.PerpetualFuturesApi.Trading.GetOrdersAsync(SettlementAsset, OrderStatus.Open);
        var triggerOrdersTask = restClient.PerpetualFuturesApi.Trading.GetTriggerOrdersAsync(SettlementAsset, true);
        var spotOrdersTask = restClient.SpotApi.Trading.GetOpenOrdersAsync();
        await Task.WhenAll(ordersTask, triggerOrdersTask, spotOrdersTask);
        ExchangeException.ThrowIfNotSuccess(ordersTask.Result);
        ExchangeException.ThrowIfNotSuccess(triggerOrdersTask.Result);
        ExchangeException.ThrowIfNotSuccess(spotOrdersTask.Result);

        return new GateOpenOrders(spotOrdersTask.Result.Data, [], ordersTask.Result.Data, triggerOrdersTask.Result.Data, [], [], []);
    }

    /// <summary>
    /// Open futures positions (non-zero size), each under its futures pair.
    /// </summary>
    private async Task<GatePositions> GetPositions()
    {
        var result = await _restClient!.PerpetualFuturesApi.Trading.GetPositionsAsync(SettlementAsset);
        ExchangeException.ThrowIfNotSuccess(result);

        return new GatePositions(result.Data
            .Where(p => p.Size != 0)
            .GroupBy(p => GetFuturesPair(p.Contract))
            .ToDictionary(g => g.Key, g => new EnhancedObservableCollection<Position>(g.Select(p => TradeMapper.ToCommon(g.Key, p)))));
    }

    /// <summary>
    /// A buy: the quantity is sized by the shared lot rule and sent as a market order when forced
    /// (price 0, immediate-or-cancel), else as a limit order at the order price that rests until cancelled.
    /// </summary>
    private async Task PlaceLongOrder(CurrencyPair currencyPair, TradingUnitType unitType, decimal orderPrice, decimal marketPrice,
        decimal orderQuantity, bool reduceOnly, bool forceMarketOrder)
    {
        var quantity = ExchangeUtils.GetLotOrderQuantity(currencyPair, TradingOperationType.Buy, unitType, orderQuantity, orderPrice,
            marketPrice, forceMarketOrder);
        await PlaceOrderInternal(currencyPair, quantity, OrderSide.Buy, reduceOnly, forceMarketOrder ? 0 : orderPrice,
            forceMarketOrder ? TimeInForce.ImmediateOrCancel : TimeInForce.GoodTillCancel);
    }

    /// <summary>
    /// The sell counterpart of <see cref="PlaceLongOrder"/>.
    /// </summary>
    private async Task PlaceShortOrder(CurrencyPair currencyPair, TradingUnitType unitType, decimal orderPrice, decimal marketPrice,
        decimal orderQuantity, bool reduceOnly, bool forceMarketOrder)
    {
        var quantity = ExchangeUtils.GetLotOrderQuantity(currencyPair, TradingOperationType.Sell, unitType, orderQuantity, orderPrice,
            marketPrice, forceMarketOrder);
        await PlaceOrderInternal(currencyPair, quantity, OrderSide.Sell, reduceOnly, forceMarketOrder ? 0 : orderPrice,
            forceMarketOrder ? TimeInForce.ImmediateOrCancel : TimeInForce.GoodTillCancel);
    }

    /// <summary>
    /// The loaded balances join the shared asset collection.
    /// </summary>
    private void UpdateAssets(Dictionary<AssetKey, Asset> assets)
    {
        foreach (var (key, asset) in assets)
        {
            Assets.Add(key, asset);
        }
    }

    /// <summary>
    /// The loaded orders join the shared order collection, pair by pair.
    /// </summary>
    private void UpdateOrders(Dictionary<CurrencyPair, EnhancedObservableCollection<Order>> orders)
    {
        foreach (var pairOrders in orders.Values)
        {
            Orders.AddRange(pairOrders);
        }
    }

    /// <summary>
    /// Stop orders are kept in the same order collection as the other orders.
    /// </summary>
    private void UpdateStopOrders(Dictionary<CurrencyPair, EnhancedObservableCollection<Order>> stopOrders) => UpdateOrders(stopOrders);

    /// <summary>
    /// The loaded positions join the shared position collection, pair by pair.
    /// </summary>
    private void UpdatePositions(Dictionary<CurrencyPair, EnhancedObservableCollection<Position>> positions)
    {
        foreach (var pairPositions in positions.Values)
        {
            Positions.AddRange(pairPositions);
        }
    }
}
