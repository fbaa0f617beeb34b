/*
 * Constants and pure helpers for placing densities on the screener map: the column X position for
 * each size, conversion from price distance to Y coordinate, the list of precision steps, and size
 * classification by volume.
 */
using System.Collections.Generic;
using JalbeDex.ApplicationCore.Primitives.Enums.Screener;

namespace JalbeDex.Presentation.Controls.Screener.Utilities;

public class ScreenerUtilities
{
    public const double EdgeValue = 100d;

    public const double FirstColumnCoordinate = 15d;
    public const double SecondColumnCoordinate = 50d;
    public const double ThirdColumnCoordinate = 85d;

    public const float DensityPixelHeight = 24f;

    public const float SeparatorCoordinateValue = 1f;

    public static readonly List<decimal> PrecisionSteps =
    [
        0.0001m, 0.0002m, 0.0003m, 0.0004m, 0.0005m,
        0.001m, 0.002m, 0.003m, 0.004m, 0.005m,
        0.01m, 0.02m, 0.03m, 0.04m, 0.05m
    ];

    public static double GetColumnCoordinate(DensitySizeType sizeType)
    {
        return sizeType switch
        {
            DensitySizeType.Small => FirstColumnCoordinate,
            DensitySizeType.Medium => SecondColumnCoordinate,
            DensitySizeType.Huge => ThirdColumnCoordinate,
            _ => throw new ArgumentOutOfRangeException(nameof(sizeType), sizeType, null)
        };
    }

    public static double AdjustDistanceCoordinates(double coordinate)
    {
        // Zero stays zero; any other value moves one SeparatorCoordinateValue away from zero, so 3
        // gives 4 and -3 gives -4.
        if (coordinate == 0d) return coordinate;

        var sign = coordinate > 0 ? 1 : -1;

        return coordinate + (SeparatorCoordinateValue * sign);
    }


    public static double TranslateDistanceToCoordinates(decimal number, decimal precision, int sideMultiplier)
    {
        // Takes the floor of the number of precision steps, so 0.0035 at 0.001 gives 3, which
        // becomes 4 with sideMultiplier 1. A zero count on a positive side is raised to 1, which
        // gives 2.
        var coordinate = (double)Math.Floor(number / precision);

        if (coordinate == 0 && sideMultiplier > 0) coordinate = 1;

        return coordinate + (SeparatorCoordinateValue * sideMultiplier);
    }

    public static decimal TranslateCoordinatesToDistance(double position, decimal precision)
    {
        // Plain product of position and precision: 4 at 0.001 gives 0.004.
        return (decimal)position * precision;
    }

    /// <summary>
    /// Both thresholds are exclusive upper bounds: a volume equal to mediumThreshHold is Medium,
    /// and one equal to hugeThreshHold is Huge.
    /// </summary>
    public static DensitySizeType GetDensitySizeType(decimal volume, decimal mediumThreshHold, decimal hugeThreshHold)
    {
        if (volume < mediumThreshHold) return DensitySizeType.Small;
        if (volume < hugeThreshHold) return DensitySizeType.Medium;
        return DensitySizeType.Huge;
    }
}
