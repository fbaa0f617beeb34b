/*
 * Maps a chart drawing-tool kind to its icon drawing, taken by key from the application-level
 * resources, for one-way bindings. Convert picks a resource key with a switch and then looks it
 * up. Input that is not a DrawElementType, a kind with no key, or a key missing from resources all
 * yield null.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace JalbeDex.Presentation.Resources.Converters;

/// <summary>
/// Converts a <see cref="DrawElementType"/> value to a <see cref="DrawingGroup"/> resource from the application resources.
/// </summary>
public class DrawElementTypeToDrawingGroupConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is DrawElementType drawingType)
        {
            // Each arm names a resource key that must exist in the application resources.
            // SupportLine reuses the HorizontalLine icon key. Any kind not listed falls to null
            // rather than throwing, so a new enum member renders no icon until it is added here.
            var drawingResourceKey = drawingType switch
            {
                DrawElementType.TrendLine => "SvgDgTrendLine",
                DrawElementType.Ray => "SvgDgRay",
                DrawElementType.ExtendedLine => "SvgDgExtendedLine",
                DrawElementType.TrendAngle => "SvgDgTrendAngle",
                DrawElementType.HorizontalLine => "SvgDgHorizontalLine",
                DrawElementType.HorizontalRay => "SvgDgHorizontalRay",
                DrawElementType.VerticalLine => "SvgDgVerticalLine",
                DrawElementType.ParallelChanel => "SvgDgParallelChanel",
                DrawElementType.FibRetracement => "SvgDgFibonacciRetracement",
                DrawElementType.Rectangle => "SvgDgRectangle",
                DrawElementType.Circle => "SvgDgCircle",
                DrawElementType.Arrow => "SvgDgArrow",
                DrawElementType.Arc => "SvgDgArc",
                DrawElementType.DownArrow => "SvgDgDownArrow",
                DrawElementType.UpArrow => "SvgDgUpArrow",
                DrawElementType.Trajectory => "SvgDgTrajectory",
                DrawElementType.Triangle => "SvgDgTriangle",
                DrawElementType.Curve => "SvgDgCurve",
                DrawElementType.CyclicLines => "SvgDgCyclicLines",
                DrawElementType.DateRange => "SvgDgDateRange",
                DrawElementType.DatePriceRange => "SvgDgDatePriceRange",
                DrawElementType.Ellipse => "SvgDgEllipse",
                DrawElementType.PriceRange => "SvgDgPriceRange",
                DrawElementType.SupportLine => "SvgDgHorizontalLine",
                DrawElementType.SignalTrend => "SvgDgSignalTrendLine",
                DrawElementType.HorizontalVolumeByPrice => "SvgDgHorizontalVolumeProfile",
                _ => null
            };

            // The Resources indexer returns null for an unknown key, and the as cast turns a
            // resource of another type into null, so both cases leave the bound target empty
            // instead of failing.
            if (!string.IsNullOrEmpty(drawingResourceKey))
                return Application.Current.Resources[drawingResourceKey] as DrawingGroup;
        }

        return null;
    }

    /// <summary>
    /// Throws, so bindings that use this converter must stay one-way.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
