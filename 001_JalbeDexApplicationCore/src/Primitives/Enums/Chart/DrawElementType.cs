/*
 * Identifies each kind of chart drawing, along with cursor modes such as Cursor, Crosshair and
 * DraggableCrosshair, with values from TrendLine = 0 to Median = 43.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Chart
{
    public enum DrawElementType
    {
        TrendLine,
        LongLine,
        Ray,
        ExtendedLine,
        TrendAngle,
        HorizontalLine,
        HorizontalRay,
        VerticalLine,
        ParallelChanel,
        FibRetracement,
        Rectangle,
        Triangle,
        Circle,
        UpArrow,
        DownArrow,
        Arrow,
        Trajectory,
        Curve,
        Arc,
        Ellipse,
        PriceRange,
        DateRange,
        DatePriceRange,
        CyclicLines,
        /// <summary>
        /// None is 24, not 0, so default(DrawElementType) and an unassigned field read as
        /// TrendLine; a "nothing selected" check has to compare against None itself.
        /// </summary>
        None,
        SignalLine,
        HorizontalVolumeProfile,
        SignalTrendLine,
        SupportLine,
        SignalTrend,
        HorizontalVolumeByPrice,
        Annotation,
        VerticalMasterAnchoredRange,
        LevelDashed,
        LevelDotted,
        Bookmark,
        Cursor,
        Crosshair,
        DraggableCrosshair,
        Ruler,
        FilledRectangle,
        FilledCube,
        Maui,
        Median,
    }
}
