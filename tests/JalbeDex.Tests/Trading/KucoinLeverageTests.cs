using System.Reflection;
using System.Runtime.CompilerServices;
using CryptoExchange.Net.StandIn;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.KuCoinSub;
using JalbeDex.Tests.MarketData;
using Xunit;

namespace JalbeDex.Tests.Trading;

/// <summary>The KuCoin trade sub-service changing a futures pair's leverage on the stand-in exchange (cross margin only).</summary>
public class KucoinLeverageTests
{
    [Fact]
    public async Task The_leverage_of_a_cross_margin_pair_without_a_position_is_set()
    {
        var market = StandInExchange.Get("Kucoin").Market("Futures");
        market.AddInstrument(new StandInInstrument { Symbol = "LEVUSDTM", BaseAsset = "LEV", QuoteAsset = "USDT" });
        var pair = new CurrencyPair
        {
            Status = CommonSymbolStatus.Trading,
            Symbol = "LEVUSDTM",
            BaseAsset = "LEV",
            QuoteAsset = "USDT",
            ExchangeType = CommonExchangeType.Kucoin,
            MarketType = MarketType.Futures
        };
        // Its start-up takes the client from ECC and fills the WPF-bound lists, which do not load here: only the client, the
        // (empty) position list and the notifications are given.
        var kucoin = (KucoinTradeSubService)RuntimeHelpers.GetUninitializedObject(typeof(KucoinTradeSubService));
        typeof(KucoinTradeSubService).GetField("restClient", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(kucoin, MarketDataHost.Ecc().Kucoin(ExchangeClientVariant.ApiKey).Rest);
        typeof(TradeSubServiceBase).GetField("positions", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(kucoin, new TradingCollection<Position>());
        typeof(TradeSubServiceBase).GetField("NotificationManager", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(kucoin, Inert<IHandlingNotificationManager>.Create());

        await kucoin.ChangeLeverage(pair, 7);

        Assert.Equal(7, market.Leverage("LEVUSDTM"));
        Assert.Equal(7, pair.Leverage);
    }
}
