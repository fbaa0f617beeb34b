/*
 * Watchlist filtering state: Disabled, Combined or Active, with Disabled at zero.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Watchlist
{
    public enum WatchlistFilteringMode
    {
        Disabled,
        Combined,
        Active
    }
}
