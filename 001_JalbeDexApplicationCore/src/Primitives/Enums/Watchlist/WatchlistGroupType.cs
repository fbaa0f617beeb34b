/*
 * Watchlist group slot: None at zero, or one of five numbered groups.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Watchlist
{
    public enum WatchlistGroupType
    {
        None,
        Group1,
        Group2,
        Group3,
        Group4,
        Group5
    }
}
