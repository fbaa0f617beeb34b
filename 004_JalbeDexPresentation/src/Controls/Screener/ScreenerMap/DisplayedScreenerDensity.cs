/*
 * Holds the display state of one density label on the screener map: its size column, text,
 * vertical coordinate, source update and measured width.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Screener;
using JalbeDex.ApplicationCore.Primitives.Models.Screener;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Displayed;

namespace JalbeDex.Presentation.Controls.Screener.ScreenerMap;

public class DisplayedScreenerDensity : CommonDisplayedDraggable
{
    public DensitySizeType DensitySizeType;
    public required string Text;
    public required double YCoordinate;
    public required ScreenerUpdate ScreenerUpdate;
    /// <summary>
    /// Null or 0 means the label is not measured yet, and the hit test then never matches it.
    /// </summary>
    public float? MeasuredWidth;
}
