/*
 * Factories that map a drawing-tool enum value to a concrete drawing plottable, add it to the plot
 * through ScottPlot's PlottableAdder, and return it cast to the drawing interface that callers
 * work with. DrawingLevelPlottable covers the level kinds and throws on a value it does not
 * handle. DrawingPlottable covers the general drawing tools and returns null for a value it does
 * not map, adding nothing to the plot in that case. Every mapped case passes the same palette and
 * Guid through. Only the horizontal and signal kinds receive the generic configuration and the
 * price precision, and only the signal kinds receive the triggered flag.
 */
using JalbeDex.ApplicationCore.Configurations.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.DrawingPlottables;
using ScottPlot;

namespace JalbeDex.Presentation.Controls.Chart.Extensions;

public static class ChartPlotExtensions
{
    /// <summary>
    /// Signal builds a SignalLine and SignalTrend a SignalTrendLine. Unknown level types throw
    /// rather than return null.
    /// </summary>
    public static IDrawingLevelPlottable DrawingLevelPlottable(this PlottableAdder adder, Coordinates coordinates, ChartPalette chartPalette, ChartGenericConfiguration chartGenericConfiguration, int precision, bool isTriggered, Guid guid, GenericLevelType genericLevelType)
    {
        // Each case constructs the plottable, hands it to adder.Plottable, which adds it to the
        // plot and returns the same object, then casts it to the level interface. If a type does
        // not implement that interface, the explicit cast throws InvalidCastException.
        switch (genericLevelType)
        {
            // A plain level is drawn as a full-width HorizontalLine, while Ray uses HorizontalRay.
            case GenericLevelType.Level:
            {
                return (IDrawingLevelPlottable)adder.Plottable(new HorizontalLine(coordinates, chartPalette, chartGenericConfiguration, precision, guid));
            }
            case GenericLevelType.Ray:
            {
                return (IDrawingLevelPlottable)adder.Plottable(new HorizontalRay(coordinates, chartPalette, chartGenericConfiguration, precision, guid));
            }

            case GenericLevelType.Signal:
            {
                return (IDrawingLevelPlottable)adder.Plottable(new SignalLine(coordinates, chartPalette, chartGenericConfiguration, precision, isTriggered, guid));
            }
            case GenericLevelType.SignalTrend:
            {
                // The trend variant needs two anchors, so the single click coordinate is passed as
                // both its start and its end.
                return (IDrawingLevelPlottable)adder.Plottable(new SignalTrendLine(coordinates, coordinates, chartPalette, chartGenericConfiguration, precision, isTriggered, guid));
            }

            // Auto levels reuse the horizontal ray, so they render the same as the Ray case.
            case GenericLevelType.AutoLevel:
            {
                return (IDrawingLevelPlottable)adder.Plottable(new HorizontalRay(coordinates, chartPalette, chartGenericConfiguration, precision, guid));
            }

            // A value with no case here raises an exception, so a level type added to the enum
            // must also be added to this switch.
            default:
                throw new ArgumentOutOfRangeException(nameof(genericLevelType), genericLevelType, null);
        }
    }

    /// <summary>
    /// This is the general counterpart of DrawingLevelPlottable. Several element types reuse the
    /// same constructors as the level factory, such as HorizontalLine, SignalLine, SignalTrendLine
    /// and HorizontalRay, and differ only in the interface they are cast to. Callers must handle a
    /// null result.
    /// </summary>
    public static IDrawingPlottable? DrawingPlottable(this PlottableAdder adder, DrawElementType drawElementType, Coordinates coordinates, ChartPalette chartPalette, ChartGenericConfiguration chartGenericConfiguration, int precision, bool isTriggered, Guid guid)
    {
        switch (drawElementType)
        {
            case DrawElementType.Curve:
            {
                // Shapes whose constructor takes two coordinates receive the same point for both.
                // This applies to Curve, Arc, Line, Rectangle and most of the following cases, so
                // each starts as a zero-size shape at the given point.
                return (IDrawingPlottable)adder.Plottable(new Curve(coordinates, coordinates, chartPalette, guid));
            }

            case DrawElementType.Arc:
            {
                return (IDrawingPlottable)adder.Plottable(new Arc(coordinates, coordinates, chartPalette, guid));
            }

            case DrawElementType.TrendLine:
            {
                // The name is qualified with DrawingPlottables because it could otherwise clash
                // with another type named Line.
                return (IDrawingPlottable)adder.Plottable(new DrawingPlottables.Line(coordinates, coordinates, chartPalette, guid));
            }
            
            case DrawElementType.Rectangle:
            {
                return (IDrawingPlottable)adder.Plottable(new Rectangle(coordinates, coordinates, chartPalette, guid));
            }

            case DrawElementType.FibRetracement:
            {
                return (IDrawingPlottable)adder.Plottable(new FibRetracement(coordinates, coordinates, chartPalette, guid));
            }

            case DrawElementType.LongLine:
            {
                // LongLine is built as a PolyLine that takes only the starting coordinate, unlike
                // the two-anchor shapes.
                return (IDrawingPlottable)adder.Plottable(new PolyLine(coordinates, chartPalette, guid));
            }

            case DrawElementType.Ray:
            {
                return (IDrawingPlottable)adder.Plottable(new Ray(coordinates, coordinates, chartPalette, guid));
            }

            case DrawElementType.ExtendedLine:
            {
                return (IDrawingPlottable)adder.Plottable(new ExtendedLine(coordinates, coordinates, chartPalette, guid));
            }

            case DrawElementType.TrendAngle:
            {
                var tmp = new TrendAngle(coordinates, coordinates, chartPalette, guid);
                return (IDrawingPlottable)adder.Plottable(tmp);
            }

            case DrawElementType.Arrow:
            {
                return (IDrawingPlottable)adder.Plottable(new Arrow(coordinates, coordinates, chartPalette, guid));
            }

            case DrawElementType.HorizontalLine:
            {
                // The level-style tools take the generic configuration and precision, which the
                // freehand shapes do not receive.
                return (IDrawingPlottable)adder.Plottable(new HorizontalLine(coordinates, chartPalette, chartGenericConfiguration, precision, guid));
            }

            case DrawElementType.SignalLine:
            {
                return (IDrawingPlottable)adder.Plottable(new SignalLine(coordinates, chartPalette, chartGenericConfiguration, precision, isTriggered, guid));
            }

            case DrawElementType.SignalTrendLine:
            {
                return (IDrawingPlottable)adder.Plottable(new SignalTrendLine(coordinates, coordinates, chartPalette, chartGenericConfiguration, precision, isTriggered, guid));
            }
            case DrawElementType.VerticalLine:
            {
                // VerticalLine, UpArrow, DownArrow and Trajectory are built from the single
                // coordinate only.
                return (IDrawingPlottable)adder.Plottable(new VerticalLine(coordinates, chartPalette, guid));
            }

            case DrawElementType.HorizontalRay:
            {
                return (IDrawingPlottable)adder.Plottable(new HorizontalRay(coordinates, chartPalette, chartGenericConfiguration, precision, guid));
            }

            // The enum member ParallelChanel maps to the ParallelChannel plottable.
            case DrawElementType.ParallelChanel:
            {
                return (IDrawingPlottable)adder.Plottable(new ParallelChannel(coordinates, coordinates, chartPalette, guid));
            }

            case DrawElementType.UpArrow:
            {
                return (IDrawingPlottable)adder.Plottable(new UpArrow(coordinates, chartPalette, guid));
            }

            case DrawElementType.DownArrow:
            {
                return (IDrawingPlottable)adder.Plottable(new DownArrow(coordinates, chartPalette, guid));
            }

            case DrawElementType.Circle:
            {
                return (IDrawingPlottable)adder.Plottable(new Circle(coordinates, coordinates, chartPalette, guid));
            }

            case DrawElementType.Trajectory:
            {
                return (IDrawingPlottable)adder.Plottable(new Trajectory(coordinates, chartPalette, guid));
            }

            case DrawElementType.Ellipse:
            {
                return (IDrawingPlottable)adder.Plottable(new Ellipse(coordinates, coordinates, chartPalette, guid));
            }

            case DrawElementType.PriceRange:
            {
                return (IDrawingPlottable)adder.Plottable(new PriceRange(coordinates, coordinates, chartPalette, guid));
            }

            case DrawElementType.DatePriceRange:
            {
                return (IDrawingPlottable)adder.Plottable(new DatePriceRange(coordinates, coordinates, chartPalette, guid));
            }
            case DrawElementType.DateRange:
            {
                return (IDrawingPlottable)adder.Plottable(new DateRange(coordinates, coordinates, chartPalette, guid));
            }

            case DrawElementType.CyclicLines:
            {
                return (IDrawingPlottable)adder.Plottable(new CyclicLines(coordinates, coordinates, chartPalette, guid));
            }
            case DrawElementType.Triangle:
            {
                return (IDrawingPlottable)adder.Plottable(new Triangle(coordinates, coordinates, chartPalette, guid));
            }
            case DrawElementType.HorizontalVolumeProfile:
            {
                return (IDrawingPlottable)adder.Plottable(new HorizontalVolumeProfile(coordinates, coordinates, chartPalette, guid));
            }
            // Any enum value without a case, including one added later, yields null, and no
            // plottable is added to the plot.
            default:
                return null;
        }
    }
}
