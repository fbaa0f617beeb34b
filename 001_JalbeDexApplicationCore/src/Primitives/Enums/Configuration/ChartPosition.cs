/*
 * Places the chart below or above; Bottom, value 0, is the default.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Configuration
{
    public enum ChartPosition
    {
        Bottom,
        Top
    }
}
