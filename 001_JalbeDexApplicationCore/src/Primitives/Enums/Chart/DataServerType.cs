namespace JalbeDex.ApplicationCore.Primitives.Enums.Chart;

/// <summary>
/// The market whose server a kline series was taken from.
/// </summary>
public enum DataServerType
{
    SpotServer,
    FuturesServer
}
