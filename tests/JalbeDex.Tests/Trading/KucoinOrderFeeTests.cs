/*
 * Drives one KuCoin spot limit buy from placement to fill and checks that the subscription
 * manager's order-update handling adds the fee to the local Order. The pair comes from an
 * ExchangeInfoService initialized over the KuCoin info sub-service, so it carries the instrument
 * added to the StandInExchange market, and its fee rates are set by hand. The local order and the
 * helper's deleted-id set are seeded through private fields. Then the private order-update
 * subscription is opened by reflection, and a price move fills the order.
 */
using System.Collections.Concurrent;
using System.Reflection;
using CryptoExchange.Net.StandIn;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.KuCoinSub;
using JalbeDex.Tests.MarketData;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace JalbeDex.Tests.Trading;

/// <summary>The KuCoin subscription manager recording the fee of an order's fills from the stand-in exchange.</summary>
public class KucoinOrderFeeTests
{
    /// <summary>
    /// Binding flags for the private instance fields and the private method reached by reflection.
    /// </summary>
    private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic;

    [Fact]
    public async Task A_spot_fill_adds_the_fee_rate_of_its_value()
    {
        var market = StandInExchange.Get("Kucoin").Market("Spot");
        market.AddInstrument(new StandInInstrument { Symbol = "KFEE-USDT", BaseAsset = "KFEE", QuoteAsset = "USDT", TickSize = 0.01m, StepSize = 0.1m });
        market.SetLastPrice("KFEE-USDT", 20m);
        // The USDT balance of 1000 covers the buy of 5 at 19, which costs 95.
        market.SetBalance("USDT", 1000m);
        var ecc = MarketDataHost.Ecc();
        var availability = MarketDataHost.Availability(ecc);
        var info = new ExchangeInfoService(MarketDataHost.Configuration(), availability,
            [new KucoinInfoSubService(availability, ecc, NullLogger<KucoinInfoSubService>.Instance)], NullLogger<ExchangeInfoService>.Instance);
        // Initialize loads the KuCoin instruments, including KFEE-USDT, so GetCurrencyPair below
        // can find it.
        await info.Initialize();
        var pair = info.GetCurrencyPair("KFEE-USDT", CommonExchangeType.Kucoin, MarketType.Spot)!;
        // Both rates are set to 0.001, so the expected fee does not depend on which of the two the
        // fill is charged at.
        pair.Fee.UpdateFees(0.001m, 0.001m);
        // A buy at 19, under the last price of 20, rests on the book; its exchange id becomes the
        // local order's Id, which ties the later fill update to this order.
        var placed = market.PlaceOrder(pair.Symbol, StandInSide.Buy, StandInOrderType.Limit, 5m, 19m).Data;
        var order = new Order
        {
            CurrencyPair = pair, Id = placed.Id.ToString(), OrderStatus = CommonOrderStatus.Created, Side = TradingOperationType.Buy,
            Type = CommonOrderType.Limit, Price = 19m, Quantity = 5m, ReduceOnly = false, State = LocalOrderState.Default
        };
        // Adding to and removing from the order list go through the WPF dispatcher, which does not load here: the order is laid
        // into the list directly, and its id is among those the helper dropped, so the fill's status update leaves it alone.
        var orders = new TradingCollection<Order>();
        ((ConcurrentDictionary<CurrencyPair, EnhancedObservableCollection<Order>>)typeof(TradingCollection<Order>)
            .GetField("_items", Flags)!.GetValue(orders)!)[pair] = new EnhancedObservableCollection<Order>([order]);
        var container = new TradingInformationContainer(orders, null!, null!, null!, null!);
        var helper = new TradeSubServiceOperationsHelper(null!, info, null!, null!, null!, null!, null!, container, null!, null!, null!);
        ((Dictionary<CommonExchangeType, HashSet<string>>)typeof(TradeSubServiceOperationsHelper)
            .GetField("_deletedOrderIds", Flags)!.GetValue(helper)!)[CommonExchangeType.Kucoin].Add(order.Id);
        // The manager gets the same helper and container, so its fill handling reaches the order
        // laid into the list above.
        var streams = new KucoinSubscriptionManager(ecc, info, null!, helper, container);
        // Start-up would take the socket client from ECC; here the API-key socket client is
        // written straight into the private field.
        typeof(KucoinSubscriptionManager).GetField("_socket", Flags)!.SetValue(streams, ecc.Kucoin(ExchangeClientVariant.ApiKey).Socket);
        // The private subscribe method is invoked as start-up would call it, and it returns the
        // subscription that is closed at the end.
        var subscription = await (Task<RenewableSubscription>)typeof(KucoinSubscriptionManager)
            .GetMethod("SubscribeToOrderUpdatesAsync", Flags)!.Invoke(streams, [CancellationToken.None])!;

        // Moving the last price down to 19 reaches the resting buy, so the exchange reports a fill
        // of 5 at 19.
        market.SetLastPrice("KFEE-USDT", 19m);
        // The order-update stream is closed before the fee is read.
        await subscription.UpdateSubscription.CloseAsync();

        // 5 at 19 is worth 95 USDT; its maker fee at 0.1% is 0.095 USDT.
        Assert.Equal(0.095m, order.Fee);
    }
}
