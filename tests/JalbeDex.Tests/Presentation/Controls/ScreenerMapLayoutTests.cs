using JalbeDex.ApplicationCore.Primitives.Enums.Screener;
using JalbeDex.Presentation.Controls.Screener.Utilities;
using Xunit;

namespace JalbeDex.Tests.Presentation.Controls;

public class ScreenerMapLayoutTests
{
    [Theory]
    [InlineData(99, 15d)]   // below the medium threshold: first column
    [InlineData(100, 50d)]  // the medium threshold itself is medium
    [InlineData(499, 50d)]
    [InlineData(500, 85d)]  // the huge threshold itself is huge
    public void Density_volume_picks_its_map_column(decimal volume, double expectedX)
    {
        var size = ScreenerUtilities.GetDensitySizeType(volume, mediumThreshHold: 100, hugeThreshHold: 500);

        Assert.Equal(expectedX, ScreenerUtilities.GetColumnCoordinate(size));
    }

    [Theory]
    [InlineData(0.0025, 1, 3d)]   // two whole steps, then the separator on the ask side
    [InlineData(0.0025, -1, 1d)]  // the same distance on the bid side
    [InlineData(0.0004, 1, 2d)]   // less than a step on the ask side still takes one row
    [InlineData(0.0004, -1, -1d)] // but not on the bid side
    public void Price_distance_becomes_rows_from_the_spread(decimal distance, int side, double expected)
    {
        Assert.Equal(expected, ScreenerUtilities.TranslateDistanceToCoordinates(distance, 0.001m, side));
    }
}
