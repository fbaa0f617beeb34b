/*
 * Right is 0 here while ScreenerTextPosition puts Left at 0, so the two enums do not convert by
 * value.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Chart
{
    public enum PositionIndicatorSide
    {
        Right,
        Left
    }
}
