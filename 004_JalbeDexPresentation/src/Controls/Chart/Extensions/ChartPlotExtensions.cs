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
    /// Signal and Trigger here map the other way round from DrawingPlottable: Trigger builds a
    /// SignalLine and Signal builds a SignalTrendLine. Unknown level types throw rather than return
    /// null.
    /// </summary>
    public static IDrawingLevelPlottable DrawingLevelPlottable(this PlottableAdder adder, Coordinates coordinates, ChartPalette chartPalette, ChartGenericConfiguration chartGenericConfiguration, int precision, bool isTriggered, Guid guid, GenericLevelType genericLevelType)
    {
        switch (genericLevelType)
        {
            case GenericLevelType.HorizontalLine:
            {
                return adder.Plottable(new HorizontalLine(coordinates, chartPalette, chartGenericConfiguration, precision, guid));
            }
            case GenericLevelType.Ray:
            {
                return adder.Plottable(new HorizontalRay(coordinates, chartPalette, chartGenericConfiguration, precision, guid));
            }

            case GenericLevelType.Trigger:
            {
                return adder.Plottable(new SignalLine(coordinates, chartPalette, chartGenericConfiguration, precision, isTriggered, guid));
            }
            case GenericLevelType.Signal:
            {
                // A two-point shape starts with both ends at the same coordinates; the second end
                // is moved later while dragging.
                return adder.Plottable(new SignalTrendLine(coordinates, coordinates, chartPalette, chartGenericConfiguration, precision, isTriggered, guid));
            }

            // Oscillator levels reuse the horizontal ray, so they render the same as the Ray case.
            case GenericLevelType.OscillatorLevel:
            {
                return adder.Plottable(new HorizontalRay(coordinates, chartPalette, chartGenericConfiguration, precision, guid));
            }

            default:
                throw new ArgumentOutOfRangeException(nameof(genericLevelType), genericLevelType, null);
        }
    }

    /// <summary>
    /// Returns null for any element type not listed, so callers must handle a missing plottable.
    /// </summary>
    public static IDrawingPlottable? DrawingPlottable(this PlottableAdder adder, DrawElementType drawElementType, Coordinates coordinates, ChartPalette chartPalette, ChartGenericConfiguration chartGenericConfiguration, int precision, bool isTriggered, Guid guid)
    {
        switch (drawElementType)
        {
            // Two-point tools are created degenerate, with start and end both at the click
            // position.
            case DrawElementType.Curve:
            {
                return adder.Plottable(new Curve(coordinates, coordinates, chartPalette, guid));
            }

            case DrawElementType.Arc:
            {
                return adder.Plottable(new Arc(coordinates, coordinates, chartPalette, guid));
            }

            case DrawElementType.Line:
            {
                return adder.Plottable(new Line(coordinates, coordinates, chartPalette, guid));
            }
            
            case DrawElementType.Rectangle:
            {
                return adder.Plottable(new Rectangle(coordinates, coordinates, chartPalette, guid));
            }

            case DrawElementType.FibRetracement:
            {
                return adder.Plottable(new FibRetracement(coordinates, coordinates, chartPalette, guid));
            }

            // PolyLine, Trajectory and the single-anchor tools take one coordinate only.
            case DrawElementType.PolyLine:
            {
                return adder.Plottable(new PolyLine(coordinates, chartPalette, guid));
            }

            case DrawElementType.Ray:
            {
                return adder.Plottable(new Ray(coordinates, coordinates, chartPalette, guid));
            }

            case DrawElementType.ExtendedLine:
            {
                return adder.Plottable(new ExtendedLine(coordinates, coordinates, chartPalette, guid));
            }

            case DrawElementType.Angle:
            {
                var tmp = new TrendAngle(coordinates, coordinates, chartPalette, guid);
                return adder.Plottable(tmp);
            }

            case DrawElementType.Arrow:
            {
                return adder.Plottable(new Arrow(coordinates, coordinates, chartPalette, guid));
            }

            case DrawElementType.HorizontalLine:
            {
                return adder.Plottable(new HorizontalLine(coordinates, chartPalette, chartGenericConfiguration, precision, guid));
            }

            // Signal maps to SignalLine and Trigger to SignalTrendLine, the reverse of the
            // GenericLevelType mapping above.
            case DrawElementType.Signal:
            {
                return adder.Plottable(new SignalLine(coordinates, chartPalette, chartGenericConfiguration, precision, isTriggered, guid));
            }

            case DrawElementType.Trigger:
            {
                return adder.Plottable(new SignalTrendLine(coordinates, coordinates, chartPalette, chartGenericConfiguration, precision, isTriggered, guid));
            }
            case DrawElementType.VerticalLine:
            {
                return adder.Plottable(new VerticalLine(coordinates, chartPalette, guid));
            }

            // Ray2 is the horizontal ray with price precision, unlike Ray, which is a two-point
            // ray.
            case DrawElementType.Ray2:
            {
                return adder.Plottable(new HorizontalRay(coordinates, chartPalette, chartGenericConfiguration, precision, guid));
            }

            case DrawElementType.ParallelChannel:
            {
                return adder.Plottable(new ParallelChannel(coordinates, coordinates, chartPalette, guid));
            }

            case DrawElementType.UpArrow:
            {
                return adder.Plottable(new UpArrow(coordinates, chartPalette, guid));
            }

            case DrawElementType.DownArrow:
            {
                return adder.Plottable(new DownArrow(coordinates, chartPalette, guid));
            }

            case DrawElementType.Circle:
            {
                return adder.Plottable(new Circle(coordinates, coordinates, chartPalette, guid));
            }

            case DrawElementType.Trajectory:
            {
                return adder.Plottable(new Trajectory(coordinates, chartPalette, guid));
            }

            case DrawElementType.Ellipse:
            {
                return adder.Plottable(new Ellipse(coordinates, coordinates, chartPalette, guid));
            }

            case DrawElementType.PriceRange:
            {
                return adder.Plottable(new PriceRange(coordinates, coordinates, chartPalette, guid));
            }

            case DrawElementType.DatePriceRange:
            {
                return adder.Plottable(new DatePriceRange(coordinates, coordinates, chartPalette, guid));
            }
            case DrawElementType.DateRange:
            {
                return adder.Plottable(new DateRange(coordinates, coordinates, chartPalette, guid));
            }

            case DrawElementType.CyclicLines:
            {
                return adder.Plottable(new CyclicLines(coordinates, coordinates, chartPalette, guid));
            }
            case DrawElementType.Triangle:
            {
                return adder.Plottable(new Triangle(coordinates, coordinates, chartPalette, guid));
            }
            case DrawElementType.HorizontalVolumeProfile:
            {
                return adder.Plottable(new HorizontalVolumeProfile(coordinates, coordinates, chartPalette, guid));
            }
            default:
                return null;
        }
    }
}
