namespace JalbeDex.ApplicationCore.Primitives.Enums.Chart;

/// <summary>
/// The asset a kline's volume is counted in.
/// </summary>
public enum TradeVolumeType
{
    Base,
    Quote
}
