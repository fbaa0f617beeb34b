/*
 * Checks the Gate trade sub-service in two ways: placing orders on the GateIo PerpetualUSDT market
 * of StandInExchange and reading them back from that market's open orders, and mapping Gate spot
 * trigger, perpetual and perpetual trigger orders into the common order shape through the
 * TradeMapper.ToCommon overloads. Each placement test adds its own instrument and last price
 * first, then builds the sub-service through Gate(), which sets only its REST client. The mapping
 * tests share two pairs that differ in market type and contract multiplier, so contract counts can
 * be traced into base units.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using CryptoExchange.Net.StandIn;
using GateIo.Net.Enums;
using GateIo.Net.Objects.Models;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.GateSub;
using JalbeDex.Tests.MarketData;
using Xunit;

namespace JalbeDex.Tests.Trading;

/// <summary>
/// The Gate trade sub-service loads its open orders through these mappings, and places its entries on the stand-in exchange.
/// </summary>
public class GateOrderMappingTests
{
    /// <summary>
    /// Pair passed to the spot trigger-order mapping test.
    /// </summary>
    private static readonly CurrencyPair SpotPair = new()
    {
        Status = CommonSymbolStatus.Trading,
        Symbol = "BTC_USDT",
        BaseAsset = "BTC",
        QuoteAsset = "USDT",
        ExchangeType = CommonExchangeType.Gate,
        MarketType = MarketType.Spot,
        TickSize = 0.1m
    };

    /// <summary>
    /// Futures pair whose ContractMultiplier of 0.001 turns Gate contract counts into base units in
    /// the mapping tests, so 5 contracts become 0.005 BTC.
    /// </summary>
    private static readonly CurrencyPair FuturesPair = new()
    {
        Status = CommonSymbolStatus.Trading,
        Symbol = "BTC_USDT",
        BaseAsset = "BTC",
        QuoteAsset = "USDT",
        ExchangeType = CommonExchangeType.Gate,
        MarketType = MarketType.Futures,
        TickSize = 0.1m,
        ContractMultiplier = 0.001m
    };

    [Fact]
    public async Task A_limit_entry_below_the_price_rests_on_the_book()
    {
        var market = StandInExchange.Get("GateIo").Market("PerpetualUSDT");
        market.AddInstrument(new StandInInstrument { Symbol = "BTC_USDT", BaseAsset = "BTC", QuoteAsset = "USDT" });
        market.SetLastPrice("BTC_USDT", 20m);
        var gate = Gate();

        // A buy of 2 lots at 19, with the market at 20, sits below the price, so it should stay on
        // the book as a limit order instead of filling.
        await gate.PlaceOrder(FuturesPair, TradingUnitType.Lot, TradingOperationType.Buy, 2m, 19m, 20m);

        // Assert.Single holds because the other placement tests use their own symbols on this
        // shared market.
        Assert.Equal(19m, Assert.Single(market.OpenOrders("BTC_USDT")).Price);
    }

    [Fact]
    public async Task A_stop_entry_beyond_the_price_waits_for_the_break()
    {
        var market = StandInExchange.Get("GateIo").Market("PerpetualUSDT");
        market.AddInstrument(new StandInInstrument { Symbol = "STP_USDT", BaseAsset = "STP", QuoteAsset = "USDT" });
        // A separate symbol keeps these orders apart from the BTC_USDT order of the limit test, so
        // the count of 2 covers only them.
        market.SetLastPrice("STP_USDT", 100m);
        var pair = new CurrencyPair
        {
            Status = CommonSymbolStatus.Trading, Symbol = "STP_USDT", BaseAsset = "STP", QuoteAsset = "USDT",
            ExchangeType = CommonExchangeType.Gate, MarketType = MarketType.Futures, TickSize = 0.1m
        };
        var gate = Gate();

        // Both stop entries are 2 lots against a market at 100; the buy triggers at 110 and the
        // sell at 90.
        await gate.PlaceStopOrder(pair, TradingUnitType.Lot, TradingOperationType.Buy, 2m, 110m, 100m, true, 0.01m);
        await gate.PlaceStopOrder(pair, TradingUnitType.Lot, TradingOperationType.Sell, 2m, 90m, 100m, true, 0.01m);

        // A long above the price and a short below it rest until the price reaches them.
        Assert.Equal(2, market.OpenOrders("STP_USDT").Count);
    }

    [Fact]
    public async Task A_limit_exit_rests_at_its_price_with_its_quantity_in_lots()
    {
        var market = StandInExchange.Get("GateIo").Market("PerpetualUSDT");
        market.AddInstrument(new StandInInstrument { Symbol = "EXT_USDT", BaseAsset = "EXT", QuoteAsset = "USDT" });
        market.SetLastPrice("EXT_USDT", 20m);
        var pair = new CurrencyPair
        {
            Status = CommonSymbolStatus.Trading, Symbol = "EXT_USDT", BaseAsset = "EXT", QuoteAsset = "USDT",
            ExchangeType = CommonExchangeType.Gate, MarketType = MarketType.Futures, TickSize = 0.1m
        };
        var gate = Gate();

        // The same exit at 25 is sent twice, once sized as 2 lots and once as 75 USDT; the
        // expected second quantity of 3 matches 75 USDT over the exit price of 25.
        await gate.PlaceOrder(pair, TradingUnitType.Lot, TradingOperationType.Sell, 2m, 25m, 20m, true);
        await gate.PlaceOrder(pair, TradingUnitType.Usdt, TradingOperationType.Sell, 75m, 25m, 20m, true);

        Assert.All(market.OpenOrders("EXT_USDT"), o => Assert.Equal(25m, o.Price));
        Assert.Equal([2m, 3m], market.OpenOrders("EXT_USDT").Select(o => o.Quantity));
    }

    [Fact]
    public void A_spot_trigger_order_takes_its_kind_from_the_trigger_direction_and_its_status_from_the_fired_order()
    {
        // A sell that fires when the price rises to 110 or above is mapped as a take profit, and
        // with no TriggeredOrderId the trigger stays Active.
        var takeProfit = TradeMapper.ToCommon(SpotPair, new GateIoTriggerOrder
        {
            Id = 11,
            Trigger = new GateIoTriggerInfo { TriggerType = TriggerType.GreaterThanOrEqual, Price = 110m },
            Order = new GateIoTriggerOrderDetails { Side = OrderSide.Sell, Type = NewOrderType.Market, Quantity = 2m }
        });

        Assert.Equal(CommonOrderType.TakeProfitMarket, takeProfit.Type);
        // A market trigger has no order price: the trigger price stands in.
        Assert.Equal(110m, takeProfit.Price);
        Assert.Equal(CommonOrderStatus.Active, takeProfit.OrderStatus);
        Assert.Equal(TradingOperationType.Sell, takeProfit.Side);

        // The opposite direction, LessThanOrEqual at 90, maps to a stop loss; a limit order keeps
        // its own price of 89 instead of the trigger price, and a TriggeredOrderId of 99 marks the
        // trigger as Filled.
        var stopLoss = TradeMapper.ToCommon(SpotPair, new GateIoTriggerOrder
        {
            Id = 12,
            TriggeredOrderId = 99,
            Trigger = new GateIoTriggerInfo { TriggerType = TriggerType.LessThanOrEqual, Price = 90m },
            Order = new GateIoTriggerOrderDetails { Side = OrderSide.Sell, Type = NewOrderType.Limit, Price = 89m, Quantity = 2m }
        });

        Assert.Equal(CommonOrderType.StopLossLimit, stopLoss.Type);
        Assert.Equal(89m, stopLoss.Price);
        Assert.Equal(CommonOrderStatus.Filled, stopLoss.OrderStatus);
    }

    [Fact]
    public void A_futures_order_counts_contracts_in_base_units_and_is_a_market_order_only_at_price_zero_and_ioc()
    {
        // Gate sizes perpetual orders in signed contracts: a positive 5 is a buy, and 5 contracts
        // times 0.001 give 0.005 BTC; with 2 remaining, 3 contracts, or 0.003 BTC, count as
        // filled.
        var market = TradeMapper.ToCommon(FuturesPair, new GateIoPerpOrder
        {
            Id = 21, Contract = "BTC_USDT", Quantity = 5m, QuantityRemaining = 2m, Price = 0m,
            TimeInForce = GateIo.Net.Enums.TimeInForce.ImmediateOrCancel, Status = GateIo.Net.Enums.OrderStatus.Open
        });

        Assert.Equal(CommonOrderType.Market, market.Type);
        Assert.Equal(0.005m, market.Quantity);
        Assert.Equal(0.003m, market.QuantityFilled);
        Assert.Equal(TradingOperationType.Buy, market.Side);

        // A negative size maps to a sell, and a nonzero price with GoodTillCancel maps to Limit,
        // in contrast to the zero-price ImmediateOrCancel order above.
        var limit = TradeMapper.ToCommon(FuturesPair, new GateIoPerpOrder
        {
            Id = 22, Contract = "BTC_USDT", Quantity = -5m, Price = 100m,
            TimeInForce = GateIo.Net.Enums.TimeInForce.GoodTillCancel, Status = GateIo.Net.Enums.OrderStatus.Open
        });

        Assert.Equal(CommonOrderType.Limit, limit.Type);
        Assert.Equal(TradingOperationType.Sell, limit.Side);
    }

    [Fact]
    public void A_perpetual_trigger_order_to_sell_carries_its_direction_in_the_side_only()
    {
        // Gate gives a sell its size as negative contracts.
        var details = new GateIoPerpTriggerOrderDetails { Contract = "BTC_USDT", Quantity = -5m, Price = 0m };
        var trigger = new GateIoTriggerInfo { TriggerType = TriggerType.LessThanOrEqual, Price = 90m };

        // The same details and trigger go through both the loaded-order overload and the update
        // overload. Both must strip the sign from -5 contracts, giving 0.005 BTC, and carry Sell
        // as the side.
        var loaded = TradeMapper.ToCommon(FuturesPair, new GateIoPerpTriggerOrder
        {
            Id = 31, Status = FuturesTriggerOrderStatus.Open, Trigger = trigger, Order = details
        });
        var updated = TradeMapper.ToCommon(FuturesPair, new GateIoPerpTriggerOrderUpdate
        {
            Id = 31, Status = FuturesTriggerOrderStatus.Open, Trigger = trigger, Order = details
        });

        Assert.Equal(TradingOperationType.Sell, loaded.Side);
        Assert.Equal(0.005m, loaded.Quantity);
        Assert.Equal(TradingOperationType.Sell, updated.Side);
        Assert.Equal(0.005m, updated.Quantity);
    }

    /// <summary>
    /// The sub-service with its REST client alone: its start-up takes that client from ECC and then fills the WPF-bound asset
    /// list, which does not load here.
    /// </summary>
    private static GateTradeSubService Gate()
    {
        // GetUninitializedObject skips the constructor, so no start-up runs and every field is
        // null or default; the placement tests rely only on the REST client.
        var gate = (GateTradeSubService)RuntimeHelpers.GetUninitializedObject(typeof(GateTradeSubService));
        // The private REST client field is written by reflection, using the REST client of the
        // API-key variant of the Gate clients.
        typeof(GateTradeSubService).GetField("_restClient", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(gate, MarketDataHost.Ecc().Gate(ExchangeClientVariant.ApiKey, null).Rest);
        return gate;
    }
}
