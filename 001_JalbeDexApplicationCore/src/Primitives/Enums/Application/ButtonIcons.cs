/*
 * Enumerates the icons a button can show, in groups: chart header controls, panels, small actions,
 * then drawing tools and cursor modes. Values run from ChartPair = 0 to MedianIcon = 46, and the
 * blank lines between groups do not affect numbering.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Application
{
    public enum ButtonIcons
    {
        ChartPair,
        ChartTimeFrame,
        ChartChartType,

        DrawingPanel,
        Watchlist,
        Wallet,
        DrawingPanelIcon,

        Plus,
        SmallSettings,
        AddToFavorite,

        /// <summary>
        /// TrendLine is 10 here but 0 in DrawElementType, so a numeric cast between the two enums
        /// does not pair members with the same name.
        /// </summary>
        TrendLine,
        Ray,
        ExtendedLine,
        TrendAngle,
        HorizontalLine,
        HorizontalRay,
        VerticalLine,
        VerticalRay,
        ParallelChanel,
        FibonacciRetracement,
        Rectangle,
        Circle,
        Arrow,
        UpArrow,
        DownArrow,
        Trajectory,
        Triangle,
        Arc,
        Polyline,
        DateRange,
        PriceRange,
        DatePriceRange,
        Ellipse,
        Curve,
        CyclicLines,
        IndicatorFunction,
        HorizontalVolumeProfile,
        SignalTrendLine,
        CursorIcon,
        CrosshairIcon,
        DraggableCrosshairIcon,
        AnnotationIcon,
        Measure,
        FilledRectangleIcon,
        FilledCubeIcon,
        MauiIcon,
        MedianIcon
    }
}
