using JalbeDex.ApplicationCore.Configurations.Watchlist;
using Xunit;

namespace JalbeDex.Tests.ApplicationCore;

public class WatchlistSettingsTests
{
    [Fact]
    public void The_saved_watchlist_timer_loads_back_and_a_reset_puts_back_its_default()
    {
        var loaded = new WatchlistGenericConfiguration();
        loaded.Load(new WatchlistGenericConfiguration { TimerIntervalSeconds = 9 }.Save());

        Assert.Equal(9, loaded.TimerIntervalSeconds);
        loaded.Reset();
        // Reset restores the value a fresh instance has, not the loaded 9.
        Assert.Equal(new WatchlistGenericConfiguration().TimerIntervalSeconds, loaded.TimerIntervalSeconds);
    }
}
