using Binance.Net.Enums;
using Binance.Net.Objects.Models.Futures;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using Xunit;

namespace JalbeDex.Tests.ApplicationCore;

public class TradeMapperTests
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
    public void A_binance_stop_order_maps_to_a_common_order()
    {
        // Quantity 0 with ReduceOnly marks a close-all stop; Price 0 means the price comes from
        // StopPrice.
        var closeAll = TradeMapper.ToCommon(Pair, new BinanceUsdFuturesOrder
        {
            Id = 7, Type = FuturesOrderType.StopMarket, Side = OrderSide.Sell, Status = OrderStatus.PendingCancel,
            Price = 0, StopPrice = 95m, Quantity = 0, ReduceOnly = true
        });

        Assert.Equal("7", closeAll.Id);
        Assert.Equal(CommonOrderType.StopLossMarket, closeAll.Type);
        // PendingCancel already reads as Cancelled.
        Assert.Equal(CommonOrderStatus.Cancelled, closeAll.OrderStatus);
        Assert.Equal(TradingOperationType.Sell, closeAll.Side);
        Assert.Equal(95m, closeAll.Price);

        var sized = TradeMapper.ToCommon(Pair, new BinanceUsdFuturesOrder
        {
            Id = 8, Type = FuturesOrderType.StopMarket, Side = OrderSide.Buy, Status = OrderStatus.New, StopPrice = 105m, Quantity = 1m
        });
        // With a quantity, the same stop market stays a plain StopMarket rather than a stop loss.
        Assert.Equal(CommonOrderType.StopMarket, sized.Type);
        Assert.Equal(TradingOperationType.Buy, sized.Side);
    }

    [Fact]
    public void A_one_way_binance_position_takes_its_side_from_the_quantity_sign()
    {
        var position = TradeMapper.ToCommon(Pair, new BinancePositionDetailsUsdt
        {
            PositionSide = PositionSide.Both, Quantity = -2m, EntryPrice = 100m, MarkPrice = 99m,
            UnrealizedPnl = 2m, Leverage = 5, MarginType = FuturesMarginType.Cross
        });

        Assert.Equal(RealPositionSide.Short, position.RealPositionSide);
        Assert.Equal(CommonPositionSide.Both, position.Side);
        // MarketPrice comes from MarkPrice. For the breakeven below, 100 × (1 − 0.0005) = 99.95,
        // floored to the 0.1 tick gives 99.9.
        Assert.Equal(99m, position.MarketPrice);
        // No breakeven from the exchange: entry less 0.05% for a short, floored to the tick.
        Assert.Equal(99.9m, position.BreakEvenPrice);
        // MaximumQuantity is the absolute size: |−2| = 2.
        Assert.Equal(2m, position.MaximumQuantity);
    }

    [Fact]
    public void A_one_way_blofin_short_keeps_the_sign_of_its_size()
    {
        // In one-way mode BloFin reports a short as a net position with a negative size.
        var pair = new CurrencyPair
        {
            Status = CommonSymbolStatus.Trading, Symbol = "BTC-USDT", BaseAsset = "BTC", QuoteAsset = "USDT",
            ExchangeType = CommonExchangeType.Blofin, MarketType = MarketType.Futures, TickSize = 0.1m, ContractMultiplier = 0.1m
        };
        var position = TradeMapper.ToCommon(pair, new BloFin.Net.Objects.Models.BloFinPosition
        {
            PositionSide = BloFin.Net.Enums.PositionSide.Net, PositionSize = -3m, AveragePrice = 100m, MarkPrice = 99m, Leverage = 5
        });

        // The quantity is size × contract multiplier, keeping the sign: −3 × 0.1 = −0.3.
        Assert.Equal(-0.3m, position.Quantity);
        Assert.Equal(RealPositionSide.Short, position.RealPositionSide);
    }

    [Fact]
    public void A_sell_fill_closes_a_long_position_and_realizes_its_profit_less_fees()
    {
        var position = TradeMapper.ToCommon(Pair, new BinancePositionDetailsUsdt
        {
            PositionSide = PositionSide.Long, Quantity = 2m, EntryPrice = 100m, Leverage = 5, MarginType = FuturesMarginType.Cross
        });

        position.AddFill(new Order
        {
            CurrencyPair = Pair, Id = "9", OrderStatus = CommonOrderStatus.Filled, Type = CommonOrderType.Market,
            Side = TradingOperationType.Sell, Price = 110m, Quantity = 2m, Fee = 0.5m,
            ReduceOnly = true, State = LocalOrderState.Default
        });

        // (110 − 100) × 2 = 20 gross, less the 0.5 fee, gives 19.5.
        Assert.Equal(19.5m, position.GetRealizedPnLFromFills());
    }

    [Fact]
    public void A_sell_fill_closes_a_one_way_long_position_and_realizes_its_profit()
    {
        // One-way mode: the side is Both and the positive quantity makes it a long.
        var position = TradeMapper.ToCommon(Pair, new BinancePositionDetailsUsdt
        {
            PositionSide = PositionSide.Both, Quantity = 2m, EntryPrice = 100m, Leverage = 5, MarginType = FuturesMarginType.Cross
        });

        position.AddFill(new Order
        {
            CurrencyPair = Pair, Id = "10", OrderStatus = CommonOrderStatus.Filled, Type = CommonOrderType.Market,
            Side = TradingOperationType.Sell, Price = 110m, Quantity = 2m, Fee = 0.5m,
            ReduceOnly = true, State = LocalOrderState.Default
        });

        // The same numbers as the hedge-mode long: a Both side with a positive quantity must give
        // the same result.
        Assert.Equal(19.5m, position.GetRealizedPnLFromFills());
    }

    [Fact]
    public void A_spot_position_closed_with_no_entry_fill_realizes_against_its_entry_price()
    {
        var spotPair = new CurrencyPair
        {
            Status = CommonSymbolStatus.Trading, Symbol = "BTCUSDT", BaseAsset = "BTC", QuoteAsset = "USDT",
            ExchangeType = CommonExchangeType.Binance, MarketType = MarketType.Spot, TickSize = 0.1m
        };
        // A spot position starts with no fill of its own; only the sale that closes it is recorded.
        var position = new Position(spotPair, 2m, 100m, 0m, 0m, CommonMarginType.Cross, 1m, CommonPositionSide.Both, 0m, null);

        position.AddFill(true, 110m, 2m, 0.5m);

        // With no buy fill, the entry price of 100 from the constructor is used: (110 − 100) × 2 −
        // 0.5 = 19.5.
        Assert.Equal(19.5m, position.GetRealizedPnLFromFills());
    }

    [Fact]
    public void Bybit_assets_are_keyed_under_the_account_type_its_pairs_look_them_up_by()
    {
        // Bybit's trade sub-service and wallet stream key assets by the account they read (the unified one); a closing
        // position or a fee finds its quote asset through MapCommon (AssetCollection.GetByCurrencyPair).
        var written = TradeMapper.ToCommon(Bybit.Net.Enums.AccountType.Unified);

        // Bybit spot and futures both map to the unified account, so both lookups land on the
        // single row the mapper writes.
        Assert.Equal(written, TradeMapper.MapCommon(MarketType.Spot, CommonExchangeType.Bybit));
        Assert.Equal(written, TradeMapper.MapCommon(MarketType.Futures, CommonExchangeType.Bybit));
    }

    [Fact]
    public void Binance_spot_and_futures_balances_are_looked_up_under_their_own_account_types()
    {
        // The trade sub-service and the account streams keep the spot and the futures wallet in a row each; a fill's fee or a
        // closing position finds its market's row through MapCommon (AssetCollection.GetByCurrencyPair).
        Assert.Equal(CommonAccountType.Spot, TradeMapper.MapCommon(MarketType.Spot, CommonExchangeType.Binance));
        // Binance keeps its spot and futures balances apart, so each market maps to its own
        // account type.
        Assert.Equal(CommonAccountType.Futures, TradeMapper.MapCommon(MarketType.Futures, CommonExchangeType.Binance));
    }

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
        // Price is 0, so the price shown is the trigger price.
        Assert.Equal(95m, stopLoss.Price);
        // AlgoOrderStatus.New reads as Created, and Triggering reads as Triggered.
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
        // A sized stop is also priced at its trigger.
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
        // A trailing stop keeps ActivatePrice as its ActivationPrice.
        Assert.Equal(120m, trailing.ActivationPrice);
        Assert.Equal(CommonOrderType.StopLimit, stopLimit.Type);
        // A stop limit shows its trigger (100), not its limit price (101).
        Assert.Equal(100m, stopLimit.Price);
        // Only trailing stops carry an activation price.
        Assert.Null(stopLimit.ActivationPrice);
    }
}
