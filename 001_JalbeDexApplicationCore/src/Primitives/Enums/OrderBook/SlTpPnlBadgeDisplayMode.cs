/*
 * Chooses whether the badge shows its value as currency or as a percent.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.OrderBook
{
    public enum SlTpPnlBadgeDisplayMode
    {
        Currency,
        Percent
    }
}
