using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using CryptoExchange.Net.StandIn;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BitgetSub;
using JalbeDex.Tests.MarketData;
using Xunit;

namespace JalbeDex.Tests.Trading;

/// <summary>The Bitget trade sub-service cancelling its orders on the stand-in exchange.</summary>
public class BitgetOrderTests
{
    private static CurrencyPair FuturesPair(string symbol) => new()
    {
        Status = CommonSymbolStatus.Trading,
        Symbol = symbol,
        BaseAsset = symbol[..^4],
        QuoteAsset = "USDT",
        ExchangeType = CommonExchangeType.Bitget,
        MarketType = MarketType.Futures
    };

    private static Order RestingBuy(StandInMarket market, CurrencyPair pair)
    {
        market.AddInstrument(new StandInInstrument { Symbol = pair.Symbol, BaseAsset = pair.BaseAsset, QuoteAsset = pair.QuoteAsset });
        market.SetLastPrice(pair.Symbol, 20m);
        var placed = market.PlaceOrder(pair.Symbol, StandInSide.Buy, StandInOrderType.Limit, 1m, 19m).Data;
        return new Order
        {
            CurrencyPair = pair, Id = placed.Id.ToString(), OrderStatus = CommonOrderStatus.Created, Side = TradingOperationType.Buy,
            Type = CommonOrderType.Limit, Price = 19m, Quantity = 1m, ReduceOnly = false, State = LocalOrderState.Default
        };
    }

    /// <summary>Adding to the list goes through the WPF dispatcher, which does not load here: the orders are laid into its two lists directly.</summary>
    private static TradingCollection<Order> Holding(params Order[] held)
    {
        var orders = new TradingCollection<Order>();
        var byPair = (ConcurrentDictionary<CurrencyPair, EnhancedObservableCollection<Order>>)typeof(TradingCollection<Order>)
            .GetField("_items", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(orders)!;
        foreach (var pairOrders in held.GroupBy(o => o.CurrencyPair))
            byPair[pairOrders.Key] = new EnhancedObservableCollection<Order>(pairOrders);
        typeof(TradingCollection<Order>).GetField("_itemsNoCP", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(orders, new EnhancedObservableCollection<Order>(held));
        return orders;
    }

    [Fact]
    public async Task Cancelling_a_futures_pair_s_orders_leaves_another_pair_s_orders_open()
    {
        var market = StandInExchange.Get("Bitget").Market("UsdtFutures");
        var otherPair = FuturesPair("OBGKEUSDT");
        var orders = Holding(RestingBuy(market, otherPair));
        // Its start-up takes the client from ECC and loads the WPF-bound lists, which do not load here: only the client, the
        // order list and the helper that drops a cancelled order are given.
        var bitget = (BitgetTradeSubService)RuntimeHelpers.GetUninitializedObject(typeof(BitgetTradeSubService));
        typeof(BitgetTradeSubService).GetField("_bitgetRestClient", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(bitget, MarketDataHost.Ecc().Bitget(ExchangeClientVariant.ApiKey).Rest);
        typeof(TradeSubServiceBase).GetField("orders", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(bitget, orders);
        typeof(TradeSubServiceBase).GetField("TradeSubServiceOperationsHelper", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(bitget, new TradeSubServiceOperationsHelper(null!, null!, null!, null!, null!, null!, null!,
                new TradingInformationContainer(orders, null!, null!, null!, null!), null!, null!, null!));

        await bitget.CancelOrders(FuturesPair("OBGCAUSDT"));

        Assert.Single(market.OpenOrders(otherPair.Symbol));
    }
}
