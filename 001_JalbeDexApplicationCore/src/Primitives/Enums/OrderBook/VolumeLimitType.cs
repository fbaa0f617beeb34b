/*
 * Three volume tiers in order, Regular, Large and ExtraLarge, with values 0 to 2.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.OrderBook
{
    public enum VolumeLimitType
    {
        Regular,
        Large,
        ExtraLarge
    }
}
