using System.Text.Json;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX.WS;
using JalbeDex.ApplicationCore.Utilities.Mappings.TigerXMap;
using Xunit;

namespace JalbeDex.Tests.ApplicationCore;

public class TigerXMappingTests
{
    private static readonly CurrencyPair Pair = new()
    {
        Status = CommonSymbolStatus.Trading,
        Symbol = "BTCUSDT",
        BaseAsset = "BTC",
        QuoteAsset = "USDT",
        ExchangeType = CommonExchangeType.Binance,
        MarketType = MarketType.Futures
    };

    [Fact]
    public void A_pair_maps_to_its_tigerx_symbol_and_back_to_its_key()
    {
        // A futures pair is written as EXCHANGE_perp_BASE_QUOTE.
        Assert.Equal("BINANCE_perp_BTC_USDT", Pair.TigerXSymbol);

        var key = TigerXTradeMapper.GetCurrencyPairKeyFromTigerXSymbol("BINANCE_perp_BTC_USDT");
        Assert.Equal(CommonExchangeType.Binance, key!.Value.ExchangeType);
        Assert.Equal(MarketType.Futures, key.Value.MarketType);
        // An unknown market tag such as "swap" gives null rather than throwing.
        Assert.Null(TigerXTradeMapper.GetCurrencyPairKeyFromTigerXSymbol("BINANCE_swap_BTC_USDT"));
    }

    [Fact]
    public void An_order_channel_message_maps_to_a_common_order()
    {
        var data = JsonSerializer.Deserialize<OrderData>(
            """{"orderId":"","clientOrderId":"c-1","orderState":"PARTIALLY_FILLED","side":"SELL","exchangeOrderType":"LIMIT","orderQty":2,"limitPrice":101.5,"executedQty":0.5,"fee":0.01,"feeCoin":"USDT","updateAt":1700000000000}""")!;

        var order = TigerXTradeMapper.ToCommon(Pair, data);

        // orderId is empty in the message, so the Id comes from clientOrderId.
        Assert.Equal("c-1", order.Id);
        Assert.Equal(CommonOrderStatus.PartiallyFilled, order.OrderStatus);
        Assert.Equal(TradingOperationType.Sell, order.Side);
        Assert.Equal(CommonOrderType.Limit, order.Type);
        Assert.Equal(101.5m, order.Price);
        Assert.Equal(0.5m, order.QuantityFilled);
    }
}
