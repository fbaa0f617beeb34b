/*
 * Horizontal side for chart elements; Left is 0 and the default.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Chart
{
    public enum HorizontalAlignment
    {
        Left,
        Right
    }
}
