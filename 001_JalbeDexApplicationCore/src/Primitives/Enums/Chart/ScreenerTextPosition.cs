/*
 * Side for screener text; Left is 0, the reverse of PositionIndicatorSide's order.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Chart
{
    public enum ScreenerTextPosition
    {
        Left,
        Right
    }
}
