/*
 * Vertical placement; Bottom is listed first, so it is 0 and the default value.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Chart
{
    public enum VerticalAlignment
    {
        Bottom,
        Top
    }
}
