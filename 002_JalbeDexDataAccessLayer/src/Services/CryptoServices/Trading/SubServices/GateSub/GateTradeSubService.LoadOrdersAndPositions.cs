/*
 * Loads open perpetual-futures orders and positions from Gate into the base service's shared
 * Orders and Positions collections. Each loader requests the Primary and Secondary settle assets
 * concurrently and passes both results to ExchangeException.ThrowIfAllNotSuccess. It then keeps
 * the data of each successful response and maps every contract to a known currency pair by
 * comparing it case-insensitively with the pair's RemoveSlash form. Positions also copy their
 * leverage onto matching pairs and start price updates for each pair that gets positions.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Objects.Sockets;
using GateIo.Net;
using GateIo.Net.Enums;
using GateIo.Net.Interfaces.Clients;
using GateIo.Net.Interfaces.Clients.PerpetualFuturesApi;
using GateIo.Net.Objects;
using GateIo.Net.Objects.Models;
using JalbeDex.ApplicationCore.Enums;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Payloads;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.GateSub;

public partial class GateTradeSubService : TradeSubServiceBase
{
    public override async Task LoadOrdersAsync()
    {
        var primaryGateFuturesTask = RestClient.PerpetualFuturesApi.Trading.GetOrdersAsync(SettleAssets.Primary, OrderStatus.Open);
        var secondaryGateFuturesTask = RestClient.PerpetualFuturesApi.Trading.GetOrdersAsync(SettleAssets.Secondary, OrderStatus.Open);

        // Both requests run in parallel, and after this await, reading Result does not block.
        await Task.WhenAll(primaryGateFuturesTask, secondaryGateFuturesTask);

        var primaryGateFutures = primaryGateFuturesTask.Result;
        var secondaryGateFutures = secondaryGateFuturesTask.Result;

        ExchangeException.ThrowIfAllNotSuccess([primaryGateFutures, secondaryGateFutures]);

        var list = new List<GateIoPerpOrder>();

        // A failed response adds nothing, so orders from the other settle asset still load.
        if (primaryGateFutures.Success) list.AddRange(primaryGateFutures.Data);
        if (secondaryGateFutures.Success) list.AddRange(secondaryGateFutures.Data);

        var pairs = base.ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.Gate);
        
        // Orders are grouped by matching pair and then flattened into Orders. If a contract
        // matches no pair, First throws InvalidOperationException.
        foreach (var kvp in list.GroupBy(o => pairs.First(p => p.RemoveSlash().Equals(o.Contract, StringComparison.OrdinalIgnoreCase)))
                     .ToDictionary(grouping => grouping.Key, grouping => new EnhancedObservableCollection<Order>(grouping.Select(o => new Order(o)))))
            base.Orders.AddRange(kvp.Value);
    }

    public override async Task LoadPositionsAsync()
    {
        var responseTask = RestClient.PerpetualFuturesApi.Trading.GetPositionsAsync(SettleAssets.Primary);
        var response2Task = RestClient.PerpetualFuturesApi.Trading.GetPositionsAsync(SettleAssets.Secondary);

        await Task.WhenAll(responseTask, response2Task);

        var response = responseTask.Result;
        var response2 = response2Task.Result;

        ExchangeException.ThrowIfAllNotSuccess([response, response2]);

        var list = new List<GateIoPosition>();

        if (response.Success) list.AddRange(response.Data);
        if (response2.Success) list.AddRange(response2.Data);

        var pairs = base.ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.Gate);

        // Only pairs whose Base is the active crypto are indexed, keyed by their RemoveSlash form.
        // If several pairs share a key, the last one is kept.
        var cache = pairs
            .Where(f => f.Base == Settings.Current.ActiveCrypto)
            .GroupBy(f => f.RemoveSlash(), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.Last(), StringComparer.OrdinalIgnoreCase);

        foreach (var position in list)
        {
            // A Leverage of 0 falls back to CrossLeverageLimit, and a missing limit gives 0. For
            // example, Leverage 0 with a limit of 20 gives 20, while 12.7 truncates to 12.
            var lev = (int)(position.Leverage == 0 ? position.CrossLeverageLimit.GetValueOrDefault() : position.Leverage);
            // A leverage of 0 leaves the pair's leverage unchanged.
            if (lev > 0 && cache.TryGetValue(position.Contract, out var cp))
                cp.Leverage = lev;
        }

        // Only contracts ending in separator plus base currency are kept. With "_" and "USDT",
        // "BTC_USDT" passes.
        foreach (var kvp in list
                     .Where(o => o.Contract.EndsWith(Settings.Current.CurrencySeparator + Settings.Current.BaseCurrency,
                         StringComparison.OrdinalIgnoreCase))
                     .GroupBy(o => pairs.First(p => p.RemoveSlash().Equals(o.Contract, StringComparison.OrdinalIgnoreCase)))
                     .ToDictionary(grouping => grouping.Key, grouping => new EnhancedObservableCollection<Position>(grouping.Select(o => new Position(o)))))
        {
            base.Positions.AddRange(kvp.Value);
            // Price updates start for each pair that has positions, and the call is not awaited.
            base.PriceUpdater.BeginUpdatingAsync(kvp.Key);
        }
    }

}
