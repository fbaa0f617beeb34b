namespace JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Screener;

/// <summary>
/// The screener alert triggers; their names are the keys of <see cref="AlertTriggerEvaluator.MapTriggeredAlerts"/>, which
/// HandlingNotificationManager reads to show each trigger's value.
/// </summary>
public enum TriggeredType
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
    VolumeExpand
}
