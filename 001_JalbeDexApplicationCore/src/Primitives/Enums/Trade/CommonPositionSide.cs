/*
 * Position side: Long, Short or Both, with Long as the zero value.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Trade
{
    public enum CommonPositionSide
    {
        Long,
        Short,
        Both
    }
}
