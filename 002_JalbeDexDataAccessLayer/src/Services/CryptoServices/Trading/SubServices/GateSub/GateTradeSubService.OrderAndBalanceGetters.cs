/*
 * Loads the account's Gate spot balances, open spot orders, spot trigger orders and
 * perpetual-futures trigger orders through the exchange client, and appends them to the shared
 * Assets and Orders collections. Each getter checks its response with an ExchangeException helper
 * before reading the data. Orders are grouped by the pair found in ExchangeInfoService's Gate pair
 * table, and that pair's quote asset is passed to ConstructOrder. Nothing is cleared first, so
 * calling a getter again appends again.
 */
using CryptoExchange.Net.Objects;
using GateIo.Net.Enums;
using GateIo.Net.Objects.Models;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.ExchangeClientsService.Abstract;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.GateSub;

public partial class GateTradeSubService : TradeSubServiceBase
{
    public async Task GetOrders_PerpTrigger()
    {
        // Both requests run at once: tasks[0] is the quote-asset query and tasks[1] the base-asset
        // query.
        var tasks = await Task.WhenAll(
            _exchangeClient.PerpetualFuturesApi.Trading.GetTriggerOrdersAsync(CurrencyPair.QuoteAsset.AsString(), true),
            _exchangeClient.PerpetualFuturesApi.Trading.GetTriggerOrdersAsync(CurrencyPair.BaseAsset.AsString(), true)
            );

        ExchangeException.ThrowIfAllNotSuccess([tasks[0], tasks[1]]);

        List<GateIoPerpTriggerOrder> orders = [];

        var baseOrders = tasks[0];
        var quoteOrders = tasks[1];
        // Each result's orders are added only when that request succeeded, so one failed request
        // still lets the other's orders through.
        if (baseOrders.Success)
        {
            orders.AddRange(baseOrders.Data);
        }
        if (quoteOrders.Success)
        {
            orders.AddRange(quoteOrders.Data);
        }

        var pairs = ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.Gate);
        // The lookup turns the order's market string into the canonical pair, whose QuoteAsset
        // labels every order in that group.
        foreach (var kvp in orders.GroupBy(o => pairs[new CurrencyPair(o.Market)]).ToDictionary(g => g.Key, g => g.Select(o => ConstructOrder(o, g.Key.QuoteAsset)).ToEnhanceObservableCollection()))
        {
            Orders.AddRange(kvp.Value);
        }
    }

    public async Task GetBalances()
    {
        var result = await _exchangeClient.SpotApi.Account.GetBalancesAsync();
        ExchangeException.ThrowIfNotSuccess(result);

        // Zero balances are dropped. ToDictionary throws if two entries share a currency.
        var dict = result.Data.Where(c => c.TotalBalance > 0)
                    .ToDictionary(b => new AssetKey(b.Currency), b => new Asset(b.Currency, b.TotalBalance));

        foreach (var kvp in dict)
        {
            Assets.Add(kvp.Key, kvp.Value);
        }
    }

    public async Task GetOrders()
    {
        var result = await _exchangeClient.SpotApi.Trading.GetOpenOrdersAsync();
        ExchangeException.ThrowIfNotSuccess(result);

        var pairs = ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.Gate);
        // The open-orders response holds per-pair order lists, which SelectMany flattens into one
        // sequence before regrouping.
        foreach (var kvp in result.Data.SelectMany(b => b.Orders).GroupBy(o => pairs[new CurrencyPair(o.Symbol)])
                    .ToDictionary(g => g.Key, g => g.Select(o => ConstructOrder(o, g.Key.QuoteAsset)).ToEnhanceObservableCollection()))
        {
            Orders.AddRange(kvp.Value);
        }
    }

    public async Task GetOrders_Trigger()
    {
        var result = await _exchangeClient.SpotApi.Trading.GetTriggerOrdersAsync(true);

        ExchangeException.ThrowIfNotSuccess(result);

        var pairs = ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.Gate);
        foreach (var kvp in result.Data.GroupBy(o => pairs[new CurrencyPair(o.Market)])
                    .ToDictionary(g => g.Key, g => g.Select(o => ConstructOrder(o, g.Key.QuoteAsset)).ToEnhanceObservableCollection()))
        {
            Orders.AddRange(kvp.Value);
        }
    }
}
