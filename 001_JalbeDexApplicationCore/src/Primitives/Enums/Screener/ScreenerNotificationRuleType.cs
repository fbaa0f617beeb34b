/*
 * Rule kinds a screener notification can be based on, from market metrics such as change percents
 * and volatility to new density and new pair events.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Screener
{
    public enum NotificationRuleType
    {
        Natr,
        BtcCorr,
        RelativeVolume,
        ChangePercent1h,
        ChangePercent4h,
        ChangePercent24h,
        Volatility,
        VolatilityExpand,
        ImpulsePercent,
        DensityNearby,
        VolumeExpand,
        NewDensity,
        NewPair
    }
}
