/*
 * Lists nine chart indicators, from VolumeProfile = 0, the default, to Stochastic = 8.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Chart
{
    public enum IndicatorType
    {
        VolumeProfile,
        ScalpBoard,
        AutoLevels,
        AutoTrends,
        Heatmap,
        Rsi,
        OpenInterest,
        OpenInterestHistogram,
        Stochastic
    }
}
