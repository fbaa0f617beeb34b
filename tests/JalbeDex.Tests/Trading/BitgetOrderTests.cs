/*
 * Drives the Bitget trade sub-service and its subscription manager against markets taken from
 * StandInExchange. Each test builds its BitgetTradeSubService without a constructor and sets only
 * the fields the tested path reads: the REST client from Ecc(), the order collection, the
 * operations helper and the notification manager. Holding fills the order collection directly, and
 * RestingBuy places a limit order on the market, so results are checked against the market's own
 * order lists.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using Bitget.Net.Enums.V2;
using Bitget.Net.Objects.Models.V2;
using CryptoExchange.Net.Objects.Sockets;
using CryptoExchange.Net.StandIn;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BitgetSub;
using JalbeDex.Tests.MarketData;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace JalbeDex.Tests.Trading;

/// <summary>The Bitget trade sub-service cancelling its orders on the stand-in exchange, and its subscription manager taking order updates.</summary>
public class BitgetOrderTests
{
    /// <summary>
    /// The base asset is the symbol minus its last four characters: OBGKEUSDT gives OBGKE, while a
    /// symbol shorter than four characters makes the slice throw.
    /// </summary>
    private static CurrencyPair FuturesPair(string symbol) => new()
    {
        Status = CommonSymbolStatus.Trading,
        Symbol = symbol,
        BaseAsset = symbol[..^4],
        QuoteAsset = "USDT",
        ExchangeType = CommonExchangeType.Bitget,
        MarketType = MarketType.Futures
    };

    /// <summary>
    /// Registers the instrument, sets its last price to 20 and places a limit buy of 1 at 19, below
    /// that price; the returned Order carries the market's id as text.
    /// </summary>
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
        // The per-pair map is read from the collection and filled by grouping the orders on their
        // pair, one collection for each pair.
        var byPair = (ConcurrentDictionary<CurrencyPair, EnhancedObservableCollection<Order>>)typeof(TradingCollection<Order>)
            .GetField("_items", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(orders)!;
        foreach (var pairOrders in held.GroupBy(o => o.CurrencyPair))
            byPair[pairOrders.Key] = new EnhancedObservableCollection<Order>(pairOrders);
        // The flat list without pair keys gets every held order, so both views hold the same
        // orders.
        typeof(TradingCollection<Order>).GetField("_itemsNoCP", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(orders, new EnhancedObservableCollection<Order>(held));
        return orders;
    }

    [Fact]
    public async Task Cancelling_a_futures_pair_s_orders_leaves_another_pair_s_orders_open()
    {
        var market = StandInExchange.Get("Bitget").Market("UsdtFutures");
        var otherPair = FuturesPair("OBGKEUSDT");
        // The only resting order is on the other pair, and the pair cancelled below has none.
        var orders = Holding(RestingBuy(market, otherPair));
        // Its start-up takes the client from ECC and loads the WPF-bound lists, which do not load here: only the client, the
        // order list and the helper that drops a cancelled order are given.
        var bitget = (BitgetTradeSubService)RuntimeHelpers.GetUninitializedObject(typeof(BitgetTradeSubService));
        typeof(BitgetTradeSubService).GetField("_bitgetRestClient", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(bitget, MarketDataHost.Ecc().Bitget(ExchangeClientVariant.ApiKey).Rest);
        typeof(TradeSubServiceBase).GetField("orders", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(bitget, orders);
        // The helper wraps the same order collection in its TradingInformationContainer, so a
        // cancelled order is dropped from the list the sub-service reads; its other dependencies
        // are null.
        typeof(TradeSubServiceBase).GetField("TradeSubServiceOperationsHelper", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(bitget, new TradeSubServiceOperationsHelper(null!, null!, null!, null!, null!, null!, null!,
                new TradingInformationContainer(orders, null!, null!, null!, null!), null!, null!, null!));

        // Cancelling by a pair with no orders of its own must not reach the orders of another
        // symbol on the same market.
        await bitget.CancelOrders(FuturesPair("OBGCAUSDT"));

        // The order placed by RestingBuy is still the one open order on its symbol.
        Assert.Single(market.OpenOrders(otherPair.Symbol));
    }

    [Fact]
    public async Task A_spot_market_buy_of_whole_lots_is_sent_as_its_quote_amount()
    {
        var market = StandInExchange.Get("Bitget").Market("Spot");
        market.AddInstrument(new StandInInstrument { Symbol = "OBGMBUSDT", BaseAsset = "OBGMB", QuoteAsset = "USDT" });
        // Last price 2 with lot precision 0 and quote precision 2 makes a buy of 5 whole lots
        // worth 5 × 2 = 10 in quote.
        market.SetLastPrice("OBGMBUSDT", 2m);
        var pair = new CurrencyPair
        {
            Status = CommonSymbolStatus.Trading, Symbol = "OBGMBUSDT", BaseAsset = "OBGMB", QuoteAsset = "USDT",
            ExchangeType = CommonExchangeType.Bitget, MarketType = MarketType.Spot, LotQuantityPrecision = 0, QuoteQuantityPrecision = 2
        };
        var ecc = MarketDataHost.Ecc();
        var bitget = (BitgetTradeSubService)RuntimeHelpers.GetUninitializedObject(typeof(BitgetTradeSubService));
        typeof(BitgetTradeSubService).GetField("_bitgetRestClient", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(bitget, ecc.Bitget(ExchangeClientVariant.ApiKey).Rest);
        typeof(TradeSubServiceBase).GetField("TradeSubServiceOperationsHelper", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(bitget, new TradeSubServiceOperationsHelper(null!, null!, null!, null!, null!, null!, null!,
                new TradingInformationContainer(null!, null!, null!, null!, null!),
                new ExchangeConnectivityService(null!, ecc, Inert<IHandlingNotificationManager>.Create(), NullLogger<ExchangeConnectivityService>.Instance),
                null!, null!));
        // The sub-service's own NotificationManager is also the Inert instance.
        typeof(TradeSubServiceBase).GetField("NotificationManager", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(bitget, Inert<IHandlingNotificationManager>.Create());

        // A lot buy of 5 at price 2 is placed on the spot pair.
        await bitget.PlaceOrder(pair, TradingUnitType.Lot, TradingOperationType.Buy, 5m, 2m, 2m, null, true);

        // Exactly one order reached the market, and its quantity is the quote amount of 10, not
        // the 5 lots.
        Assert.Equal(10m, Assert.Single(market.Orders("OBGMBUSDT")).Quantity);
    }

    [Fact]
    public async Task A_spot_order_update_batch_goes_on_past_an_order_removed_here()
    {
        var market = StandInExchange.Get("Bitget").Market("Spot");
        // TickSize 0.01 and StepSize 0.1 give the instrument the precisions the info service reads
        // when it loads pairs.
        market.AddInstrument(new StandInInstrument { Symbol = "OBGUPUSDT", BaseAsset = "OBGUP", QuoteAsset = "USDT", TickSize = 0.01m, StepSize = 0.1m });
        market.SetLastPrice("OBGUPUSDT", 2m);
        var ecc = MarketDataHost.Ecc();
        var availability = MarketDataHost.Availability(ecc);
        var info = new ExchangeInfoService(MarketDataHost.Configuration(), availability,
            [new BitgetInfoSubService(availability, ecc, NullLogger<BitgetInfoSubService>.Instance)], NullLogger<ExchangeInfoService>.Instance);
        // Initialize loads the exchange's pairs, after which GetCurrencyPair returns the OBGUPUSDT
        // spot pair.
        await info.Initialize();
        var pair = info.GetCurrencyPair("OBGUPUSDT", CommonExchangeType.Bitget, MarketType.Spot)!;
        var known = new Order
        {
            CurrencyPair = pair, Id = "72", OrderStatus = CommonOrderStatus.Created, Side = TradingOperationType.Buy,
            Type = CommonOrderType.Limit, Price = 1.9m, Quantity = 1m, ReduceOnly = false, State = LocalOrderState.Default
        };
        // Only order 72 is held; order 71 is not in the list.
        var container = new TradingInformationContainer(Holding(known), null!, null!, null!, null!);
        var helper = new TradeSubServiceOperationsHelper(null!, null!, null!, null!, null!, null!, null!, container, null!, null!, null!);
        // Order 71 was cancelled from here: its id is among those the helper dropped, as the cancel leaves it.
        ((Dictionary<CommonExchangeType, HashSet<string>>)typeof(TradeSubServiceOperationsHelper)
            .GetField("_deletedOrderIds", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(helper)!)[CommonExchangeType.Bitget].Add("71");
        // The subscription manager gets the same helper and container that hold order 72 and the
        // dropped id 71.
        var streams = new BitgetSubscriptionManager(null!, info, null!, helper, container);

        // The private handler is invoked directly with one batch: 71, cancelled and already
        // removed, comes before 72, partially filled.
        typeof(BitgetSubscriptionManager).GetMethod("OnOrderSpotUpdate", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(streams,
        [
            new DataEvent<BitgetOrderUpdate[]>(
            [
                new BitgetOrderUpdate { OrderId = "71", Symbol = pair.Symbol, Status = OrderStatus.Cancelled },
                new BitgetOrderUpdate { OrderId = "72", Symbol = pair.Symbol, Status = OrderStatus.PartiallyFilled }
            ], pair.Symbol)
        ]);

        // Order 72 took its status from the batch, so the removed order 71 ahead of it did not
        // stop the batch.
        Assert.Equal(CommonOrderStatus.PartiallyFilled, known.OrderStatus);
    }
}
