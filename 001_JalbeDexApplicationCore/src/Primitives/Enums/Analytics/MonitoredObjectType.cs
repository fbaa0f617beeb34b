/*
 * Separates a density-change watch that places a market order from one that raises a signal; the
 * first is 0 and the default.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Analytics
{
    public enum MonitoredObjectType
    {
        OnDensityChangePlaceMarketOrder,
        OnDensityChangeSignal,
    }
}
