using JalbeDex.ApplicationCore.Configurations.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Preset;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.Presentation.ViewModels.Configuration.Trading;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

namespace JalbeDex.Tests.Presentation.Configuration;

public class TradeQuantityDefaultsTests
{
    // The configuration's constructor builds cascades through the WPF dispatcher: made without it,
    // with the global slot and the per-market store it resolves through.
    private static OrderBookGenericConfiguration Configuration(OrderBookDefaultQuantityModel slot2)
    {
        // GetUninitializedObject runs no constructor, so every field is at its default except the
        // two set below; only members that read just those two can be exercised.
        var configuration = (OrderBookGenericConfiguration)RuntimeHelpers.GetUninitializedObject(typeof(OrderBookGenericConfiguration));
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
        typeof(OrderBookGenericConfiguration).GetField("_defaultFiatQuantityModel2", flags)!.SetValue(configuration, slot2);
        // The store's fallback is bound to this configuration's own GetGlobalTradeQuantity, so a
        // later edit to slot2 shows through every market row built on it.
        var global = typeof(OrderBookGenericConfiguration).GetMethod("GetGlobalTradeQuantity", flags)!
            .CreateDelegate<Func<TradingQuantityType, decimal>>(configuration);
        typeof(OrderBookGenericConfiguration).GetField("_marketDefaultsStore", flags)!.SetValue(configuration,
            new OrderBookMarketDefaultsStore(() => false, () => { }, _ => { }, _ => { }, () => { }, global));
        return configuration;
    }

    [Fact]
    public void A_market_row_overrides_its_slot_and_falls_back_to_the_global_default()
    {
        var slot2 = new OrderBookDefaultQuantityModel(TradingUnitType.Usdt, TradingQuantityType.Quantity2) { Quantity = 250m };
        var configuration = Configuration(slot2);
        var market = configuration.GetOrCreateMarketDefaults(new OrderBookMarketDefaultsKey(CommonExchangeType.Bybit, MarketType.Futures));
        var row = new TradingTradeQuantityDefaultRowViewModel(configuration, TradingQuantityType.Quantity2,
            market.TradeQuantityDefaults, market.Key, slot2);

        row.QuantityText = "400";
        Assert.Equal("400", row.EffectiveQuantityText);
        Assert.True(row.IsResetVisible);

        // Typing the global value back leaves no override.
        row.QuantityText = "250";
        // Entering the same value as the global slot (250) clears the text to empty, so the market
        // keeps no override of its own.
        Assert.Equal(string.Empty, row.QuantityText);
        Assert.False(row.IsResetVisible);

        row.QuantityText = "400";
        row.ResetCommand.Execute(null);
        Assert.Equal("250", row.EffectiveQuantityText);

        // The global row edits the slot the market falls back to.
        new TradingTradeQuantityDefaultRowViewModel(configuration, TradingQuantityType.Quantity2, slot2).QuantityText = "300";
        Assert.Equal("300", row.EffectiveQuantityText);
    }
}
