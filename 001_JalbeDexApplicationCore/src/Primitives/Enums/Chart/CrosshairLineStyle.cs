/*
 * Selects how crosshair lines are stroked; Solid, value 0, is the default.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Chart
{
    public enum CrosshairLineStyle
    {
        Solid,
        Dashed,
        Dots,
        DashDots
    }
}
