/*
 * Chooses whether zooming scales both chart axes or only the X axis; BothAxes, value 0, is the
 * default.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Chart
{
    public enum ChartZoomMode
    {
        BothAxes,
        XAxisOnly
    }
}
