using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using Xunit;

namespace JalbeDex.Tests.ApplicationCore;

public class TradeUtilitiesTests
{
    [Fact]
    public void PnL_flips_sign_for_a_short()
    {
        // (90 − 100) × 2 = −20 for a long; a short negates the result.
        Assert.Equal(-20m, TradeUtilities.CalculatePnL(RealPositionSide.Long, 90m, 100m, 2m));
        Assert.Equal(20m, TradeUtilities.CalculatePnL(RealPositionSide.Short, 90m, 100m, 2m));
    }

    [Fact]
    public void Trailing_stop_activation_already_reached_moves_one_tick_away()
    {
        // An activation already reached moves one 0.5 tick beyond the price: 100 + 0.5 = 100.5, or
        // 99.5 − 0.5 = 99 when none is given. An activation of 105, not yet reached, is kept as
        // given.
        Assert.Equal(100.5m, TradeUtilities.GetTrailingStopActivatePrice(true, 99.5m, 100m, 0.5m, 99m));
        Assert.Equal(99m, TradeUtilities.GetTrailingStopActivatePrice(false, 99.5m, 100m, 0.5m, null));
        Assert.Equal(105m, TradeUtilities.GetTrailingStopActivatePrice(true, 99.5m, 100m, 0.5m, 105m));
    }
}
