/*
 * Five places where the Natr board can sit; TopRight, value 0, is the default.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Chart
{
    public enum NatrBoardPosition
    {
        TopRight,
        BottomRight,
        CenterBottom,
        LeftBottom,
        LeftTop
    }
}
