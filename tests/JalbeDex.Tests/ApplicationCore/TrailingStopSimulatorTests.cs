using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Services.TrailingStop;
using Xunit;

namespace JalbeDex.Tests.ApplicationCore;

public class TrailingStopSimulatorTests
{
    [Fact]
    public void Sell_trailing_stop_activates_follows_the_peak_floored_to_tick_and_triggers()
    {
        var simulator = new TrailingStopSimulator(TradingOperationType.Sell, activationPrice: 100m, callbackRatePercent: 1m, tickSize: 0.1m);
        decimal? triggeredAt = null;
        simulator.Triggered += price => triggeredAt = price;

        // 99 is below the activation price of 100, so the stop stays inactive.
        simulator.OnPriceUpdate(99m);
        Assert.False(simulator.IsActivated);

        simulator.OnPriceUpdate(100m);
        Assert.True(simulator.IsActivated);
        // On activation at 100 the stop is 100 × 0.99 = 99.
        Assert.Equal(99m, simulator.TrailingStopPrice);

        // 110 * 0.99 = 108.9; 110.05 * 0.99 = 108.9495 floors to 108.9 as well.
        simulator.OnPriceUpdate(110.05m);
        Assert.Equal(108.9m, simulator.TrailingStopPrice);

        simulator.OnPriceUpdate(109m);
        Assert.Null(triggeredAt);
        // The stop triggers on a price equal to it, not only on a price below it.
        simulator.OnPriceUpdate(108.9m);
        Assert.Equal(108.9m, triggeredAt);
        Assert.True(simulator.IsTriggered);
    }

    [Fact]
    public void Buy_trailing_stop_follows_the_valley_upwards()
    {
        var simulator = new TrailingStopSimulator(TradingOperationType.Buy, activationPrice: 100m, callbackRatePercent: 1m, tickSize: 0.1m);

        simulator.OnPriceUpdate(100m);
        // A buy stop sits above the valley: 100 × 1.01 = 101.
        Assert.Equal(101m, simulator.TrailingStopPrice);
        simulator.OnPriceUpdate(90m);
        // 90 × 1.01 = 90.9.
        Assert.Equal(90.9m, simulator.TrailingStopPrice);
        simulator.OnPriceUpdate(91m);
        // 91 is at or above the stop of 90.9, so the stop triggers.
        Assert.True(simulator.IsTriggered);
    }
}
