using Binance.Net.Enums;
using Binance.Net.Objects.Models.Futures;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using Xunit;

namespace JalbeDex.Tests.Trading;

/// <summary>
/// The Binance trade sub-service loads its open conditional orders through this mapping, and its protection-order restore
/// after a reversal finds the stop-loss and take-profit orders by the kinds it gives.
/// </summary>
public class BinanceConditionalOrderTests
{
    private static readonly CurrencyPair Pair = new()
    {
        Status = CommonSymbolStatus.Trading,
        Symbol = "BTCUSDT",
        BaseAsset = "BTC",
        QuoteAsset = "USDT",
        ExchangeType = CommonExchangeType.Binance,
        MarketType = MarketType.Futures,
        TickSize = 0.1m
    };

    [Fact]
    public void A_close_position_conditional_order_reads_as_stop_loss_or_take_profit_at_its_trigger_price()
    {
        // Placed with closePosition: no quantity, no limit price.
        var stopLoss = TradeMapper.ToCommon(Pair, new BinanceFuturesConditionalOrder
        {
            Id = 31, Type = FuturesOrderType.StopMarket, Side = OrderSide.Sell, Status = AlgoOrderStatus.New,
            Price = 0, TriggerPrice = 95m, Quantity = 0, ClosePosition = true
        });
        var takeProfit = TradeMapper.ToCommon(Pair, new BinanceFuturesConditionalOrder
        {
            Id = 32, Type = FuturesOrderType.TakeProfitMarket, Side = OrderSide.Sell, Status = AlgoOrderStatus.Triggering,
            Price = 0, TriggerPrice = 110m, Quantity = 0, ClosePosition = true
        });

        Assert.Equal(CommonOrderType.StopLossMarket, stopLoss.Type);
        Assert.Equal(95m, stopLoss.Price);
        Assert.Equal(CommonOrderStatus.Created, stopLoss.OrderStatus);
        Assert.Equal(TradingOperationType.Sell, stopLoss.Side);
        Assert.Equal(CommonOrderType.TakeProfitMarket, takeProfit.Type);
        Assert.Equal(110m, takeProfit.Price);
        Assert.Equal(CommonOrderStatus.Triggered, takeProfit.OrderStatus);

        // A sized stop is a plain stop-market order, not a position's protection.
        var sized = TradeMapper.ToCommon(Pair, new BinanceFuturesConditionalOrder
        {
            Id = 33, Type = FuturesOrderType.StopMarket, Side = OrderSide.Buy, Status = AlgoOrderStatus.New, TriggerPrice = 105m, Quantity = 1m
        });
        Assert.Equal(CommonOrderType.StopMarket, sized.Type);
        Assert.Equal(105m, sized.Price);
        Assert.Equal(TradingOperationType.Buy, sized.Side);
    }

    [Fact]
    public void A_trailing_stop_keeps_its_activation_price_and_a_stop_limit_its_trigger()
    {
        var trailing = TradeMapper.ToCommon(Pair, new BinanceFuturesConditionalOrder
        {
            Id = 41, Type = FuturesOrderType.TrailingStopMarket, Side = OrderSide.Sell, Status = AlgoOrderStatus.New,
            Price = 0, ActivatePrice = 120m, Quantity = 2m
        });
        var stopLimit = TradeMapper.ToCommon(Pair, new BinanceFuturesConditionalOrder
        {
            Id = 42, Type = FuturesOrderType.Stop, Side = OrderSide.Buy, Status = AlgoOrderStatus.New,
            Price = 101m, TriggerPrice = 100m, Quantity = 2m
        });

        Assert.Equal(CommonOrderType.TrailingStopMarket, trailing.Type);
        Assert.Equal(120m, trailing.ActivationPrice);
        Assert.Equal(CommonOrderType.StopLimit, stopLimit.Type);
        Assert.Equal(100m, stopLimit.Price);
        Assert.Null(stopLimit.ActivationPrice);
    }
}
