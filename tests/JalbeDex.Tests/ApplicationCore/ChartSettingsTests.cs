using System.Linq;
using JalbeDex.ApplicationCore.Configurations.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using Xunit;

namespace JalbeDex.Tests.ApplicationCore;

public class ChartSettingsTests
{
    [Fact]
    public void Saved_chart_settings_load_back_and_mark_the_favourite_intervals()
    {
        // The default favourites must not include "1M", or the check on "1M" below would pass even
        // without loading.
        Assert.Equal(["1m", "5m", "15m", "30m", "1h", "4h", "1d", "1w"], ChartGenericConfiguration.DefaultFavoriteIntervals);

        var saved = new ChartGenericConfiguration { FavoriteIntervals = ["1h", "1M"] }.Save();

        var loaded = new ChartGenericConfiguration();
        loaded.Load(saved);

        Assert.Equal(["1h", "1M"], loaded.FavoriteIntervals);
        // IntervalStorage.Common is shared state that loading marks; "1m" staying unmarked shows
        // that "1M" matches case-sensitively.
        Assert.True(IntervalStorage.Common.Single(i => i.Value == "1h").IsFavorite);
        Assert.True(IntervalStorage.Common.Single(i => i.Value == "1M").IsFavorite);
        Assert.False(IntervalStorage.Common.Single(i => i.Value == "1m").IsFavorite);
    }
}
