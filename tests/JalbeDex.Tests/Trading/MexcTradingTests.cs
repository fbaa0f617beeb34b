/*
 * Exercises two MEXC paths using objects built without their constructors. The first is a futures
 * stop order sized in USDT, placed by the trade sub-service and read back from the Mexc Futures
 * market of StandInExchange. The second is the spot account stream's subscribe and keep-alive in
 * the subscription manager. Each object gets only the private fields its methods reach, set by
 * reflection, and the second test passes when both private methods complete without throwing.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.StandIn;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.MexcSub;
using JalbeDex.Tests.MarketData;
using Mexc.Net.Clients;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace JalbeDex.Tests.Trading;

/// <summary>The MEXC trade sub-service and its subscription manager on the stand-in exchange.</summary>
public class MexcTradingTests
{
    /// <summary>
    /// Binding flags for the private instance fields and methods reached by reflection.
    /// </summary>
    private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic;

    [Fact]
    public async Task A_futures_stop_order_in_usdt_is_sent_as_the_amount_over_the_market_price()
    {
        var market = StandInExchange.Get("Mexc").Market("Futures");
        market.AddInstrument(new StandInInstrument { Symbol = "MXSTOP_USDT", BaseAsset = "MXSTOP", QuoteAsset = "USDT" });
        // A ContractMultiplier of 1 makes one contract equal one base unit, so the USDT size turns
        // straight into contracts.
        var pair = new CurrencyPair
        {
            Status = CommonSymbolStatus.Trading,
            Symbol = "MXSTOP_USDT",
            BaseAsset = "MXSTOP",
            QuoteAsset = "USDT",
            ExchangeType = CommonExchangeType.Mexc,
            MarketType = MarketType.Futures,
            ContractMultiplier = 1m
        };
        // Its start-up takes the client from ECC and fills the WPF-bound lists, which do not load here: only the client, the
        // pair's leverage as already read, the helper and the notifications are given.
        var ecc = MarketDataHost.Ecc();
        var mexc = (MexcTradeSubService)RuntimeHelpers.GetUninitializedObject(typeof(MexcTradeSubService));
        // The order is placed through the REST client of the API-key variant.
        typeof(MexcTradeSubService).GetField("_client", Flags)!.SetValue(mexc, ecc.Mexc(ExchangeClientVariant.ApiKey).Rest);
        typeof(MexcTradeSubService).GetField("_leverageConfiguredSymbols", Flags)!
            .SetValue(mexc, new HashSet<string>(StringComparer.OrdinalIgnoreCase) { pair.Symbol });
        // The helper field is declared on TradeSubServiceBase, so it is looked up there. The
        // helper gets a container and an ExchangeConnectivityService over the same ECC, with every
        // other dependency null.
        typeof(TradeSubServiceBase).GetField("TradeSubServiceOperationsHelper", Flags)!.SetValue(mexc,
            new TradeSubServiceOperationsHelper(null!, null!, null!, null!, null!, null!, null!,
                new TradingInformationContainer(null!, null!, null!, null!, null!),
                new ExchangeConnectivityService(null!, ecc, Inert<IHandlingNotificationManager>.Create(), NullLogger<ExchangeConnectivityService>.Instance),
                null!, null!));
        // NotificationManager is also declared on the base type, so it is looked up there.
        typeof(TradeSubServiceBase).GetField("NotificationManager", Flags)!
            .SetValue(mexc, Inert<IHandlingNotificationManager>.Create());

        // A buy stop of 300 USDT that triggers at 110, with the market at 100. The size is 300 /
        // 100 = 3 contracts, not 300 / 110.
        await mexc.PlaceStopOrder(pair, TradingUnitType.Usdt, TradingOperationType.Buy, 300m, 110m, 100m, false, 0m);

        Assert.Equal(3m, Assert.Single(market.OpenOrders("MXSTOP_USDT")).Quantity);
    }

    [Fact]
    public async Task A_spot_stream_keeps_its_listen_key_alive()
    {
        // Its start takes the clients from ECC and runs the keep-alive only after ten minutes: the clients are given and the
        // account stream's subscribe and keep-alive are called as its lifecycle calls them.
        var rest = new MexcRestClient();
        // Credentials are set on the REST client that the account stream uses for its listen key.
        rest.SetApiCredentials(new ApiCredentials("key", "secret"));
        var manager = (MexcSubscriptionManager)RuntimeHelpers.GetUninitializedObject(typeof(MexcSubscriptionManager));
        typeof(MexcSubscriptionManager).GetField("_mexcRestClient", Flags)!.SetValue(manager, rest);
        typeof(MexcSubscriptionManager).GetField("_mexcSocketClient", Flags)!.SetValue(manager, new MexcSocketClient());

        // SubscribeSpotAccountUpdates opens the account stream and returns the subscription that
        // KeepAlive then receives, so the two calls must run in this order.
        var subscription = await (Task<RenewableSubscription>)typeof(MexcSubscriptionManager)
            .GetMethod("SubscribeSpotAccountUpdates", Flags)!.Invoke(manager, [CancellationToken.None])!;
        // KeepAlive is called directly with that subscription; the test passes if it completes
        // without an exception.
        await (Task)typeof(MexcSubscriptionManager).GetMethod("KeepAlive", Flags)!.Invoke(manager, [subscription, CancellationToken.None])!;

        // Closing the subscription ends the socket stream opened above.
        await subscription.UpdateSubscription.CloseAsync();
    }
}
