namespace JalbeDex.ApplicationCore.Primitives.Enums.Chart;

/// <summary>
/// How a kline series was obtained.
/// </summary>
public enum DataUpdateType
{
    /// <summary>Historical klines asked for over REST.</summary>
    History
}
