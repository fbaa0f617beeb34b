/*
 * Clamps chart settings into fixed inclusive ranges: each method returns the value unchanged
 * inside its bounds and the nearest bound otherwise, so ValidateNatrLength(1) gives 2 and
 * ValidateNatrLength(250) gives 100.
 */
namespace JalbeDex.ApplicationCore.Utilities;

public static class ChartUtilities
{
    public static int ValidatePrecisionShortenBy(int value) => value is < 0 ? 0 : value > 16 ? 16 : value;

    public static int ValidateNatrLength(int value) => value is < 2 ? 2 : value > 100 ? 100 : value;

    public static int ValidateNatrAvgVolLength(int value) => value is < 1 ? 1 : value > 100 ? 100 : value;

    public static int ValidateNatrThresholdDayVol(int value) => value is < 0 ? 0 : value > 1000000000 ? 1000000000 : value;

    public static int ValidateNatrThresholdAvgVol(int value) => value is < 0 ? 0 : value > 1000000000 ? 1000000000 : value;

    /// <summary>
    /// A NaN value fails both comparisons and comes back as NaN.
    /// </summary>
    public static double ValidateNatrThresholdNatr(double value) => value < 0 ? 0 : value > 100 ? 100 : value;

    public static int ValidateNatrCorrPeriod(int value) => value is < 1 ? 1 : value > 100 ? 100 : value;

    public static int ValidateVolumeProfileIntervals(int value) => value is < 10 ? 10 : value > 100 ? 100 : value;

    public static double ValidateVolumeProfileMaxWidthRatio(double value) => value < 1 ? 1 : value > 50 ? 50 : value;

    /// <summary>
    /// Only a lower bound applies, so any non-negative count passes through and -5 becomes 0.
    /// </summary>
    public static int ValidateVolumeProfileLookback(int value) => value < 0 ? 0 : value;

    public static double ValidateProfileLineThickness(double value) => value < 0.5 ? 0.5 : value > 5 ? 5 : value;
}
