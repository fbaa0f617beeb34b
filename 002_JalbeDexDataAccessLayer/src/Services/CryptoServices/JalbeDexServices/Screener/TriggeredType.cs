namespace JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Screener;

/// <summary>
/// The screener alert triggers; their names are the keys of <see cref="AlertTriggerEvaluator.MapTriggeredAlerts"/>.
/// </summary>
public enum TriggeredType
{
    Natr,
    BTCCorrelation,
    RelativeVolume,
    MinChangePercent1h,
    MinChangePercent4h,
    MinChangePercent24h,
    Volatility,
    VolatilityExpand,
    ImpulsePercent,
    VolumeExpand
}
