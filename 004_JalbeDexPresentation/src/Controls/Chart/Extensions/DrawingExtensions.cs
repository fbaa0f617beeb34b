/*
 * Static geometry and formatting helpers used when drawing and hit-testing chart shapes in pixel
 * space. They cover distances, midpoints, reflection through a midpoint, signed angles and
 * arrowhead points. Hit tests check circles, boxes, polygons and segment chains. Two interpolation
 * objects are exposed as shared instances.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using SkiaSharp;
using System.Text;
using Coordinates = ScottPlot.Coordinates;

namespace JalbeDex.Presentation.Controls.Chart.Extensions;

public static class DrawingExtensions
{
    /// <summary>
    /// One shared instance for all callers. CubicInterpolation has no fields, so sharing it carries
    /// no data between calls.
    /// </summary>
    public static CubicInterpolation Cubic { get; } = new();
    public static LagrangeInterpolation Lagrange { get; } = new();

    /// <summary>
    /// Returns the Euclidean length of the segment, not a stroke width. For example, (0,0) to (3,4)
    /// gives 5.
    /// </summary>
    public static float GetLineWidth(float x1, float y1, float x2, float y2)
    {
        return float.Sqrt(float.Pow(x2 - x1, 2) +
                          float.Pow(y2 - y1, 2));
    }

    public static float GetLineWidth(SKPoint first, SKPoint second)
    {
        return GetLineWidth(first.X, first.Y, second.X, second.Y);
    }

    /// <summary>
    /// Reflects the point through the midpoint of start and end, that is 2*mid - point. For
    /// example, start (0,0), end (4,0) and point (1,3) give (3,-3).
    /// </summary>
    public static SKPoint GetOppositePointBehindLine(SKPoint point, SKPoint start, SKPoint end)
    {
        var middlePoint = GetCenterBetween(start, end);

        var direction = new SKPoint(point.X - middlePoint.X, point.Y - middlePoint.Y);

        direction.X *= -1;
        direction.Y *= -1;
        // Перемещаем источник в противоположном направлении
        direction.X += middlePoint.X;
        direction.Y += middlePoint.Y;
        return direction;
    }

    public static SKPoint GetCenterBetween(this SKPoint start, SKPoint end)
    {
        var x = (start.X + end.X) / 2;
        var y = (start.Y + end.Y) / 2;
      
        return new SKPoint(x,y);
    }

    public static Coordinates GetCenterBetween(this Coordinates start, Coordinates end)
    {
        var x = (start.X + end.X) / 2;
        var y = (start.Y + end.Y) / 2;
        return new Coordinates(x, y);
    }

    /// <summary>
    /// Angle at a between rays a→b and a→c, in degrees from the arccosine of the normalised dot
    /// product. The sign is positive only when b.Y exceeds c.Y. When both rays are horizontal, it
    /// returns 0 if they point the same way and 180 otherwise. Example: a(0,0), b(1,0), c(0,1)
    /// gives -90.
    /// </summary>
    public static double GetAngleBetweenLines(this SKPoint a, SKPoint b, SKPoint c)
    {
        var ab = b.X - a.X;
        var db = b.Y - a.Y;
        var ac = c.X - a.X;
        var dc = c.Y - a.Y;

        if (db == 0 && dc == 0)
        {
            return ab * ac >= 0 ? 0 : 180;
        }

        var angle = Math.Acos((ab * ac + db * dc) / (Math.Sqrt(ab * ab + db * db) * Math.Sqrt(ac * ac + dc * dc)));
        angle *= 180.0 / Math.PI;

        if (b.Y > c.Y)
        {
            return angle;
        }

        return -angle;
    }

    /// <summary>
    /// Replaces the last element in place and does nothing on an empty list.
    /// </summary>
    public static void EditLast<T>(this List<T> list, T item)
    {
        if (list.Count == 0)
        {
            return;
        }

        list[list.Count - 1] = item;
    }

    /// <summary>
    /// The direction is reversed from end back toward start, and two wing points are placed
    /// arrowLength away from end at ±arrowAngle radians. Example: start (0,0), end (10,0) and
    /// arrowAngle π/6 give (-7.32,10) and (-7.32,-10).
    /// </summary>
    public static SKPoint[] GetArrowPoints(this SKPoint start, SKPoint end, float arrowAngle, float arrowLength = 20f)
    {
        var angle = MathF.Atan2(end.Y - start.Y, end.X - start.X) + MathF.PI;
        var point1 = new SKPoint(
            end.X + (arrowLength * MathF.Cos(angle - arrowAngle)),
            end.Y + (arrowLength * MathF.Sin(angle - arrowAngle)));
        var point2 = new SKPoint(
            end.X + (arrowLength * MathF.Cos(angle + arrowAngle)),
            end.Y + (arrowLength * MathF.Sin(angle + arrowAngle)));
        return new[] { point1, point2 };
    }


    /// <summary>
    /// With reduction, values of at least 1,000,000 or 1,000 become millions or thousands rounded
    /// to one decimal, for example 1,234,000 gives "1.2M". Smaller values are rounded to the given
    /// decimals. Negative quantities are never abbreviated. Output always uses invariant-culture
    /// formatting.
    /// </summary>
    public static string GetQuantityText(this decimal quantity, bool isThousandsReduced, int decimals)
    {
        var sb = new StringBuilder();
        if (isThousandsReduced)
        {
            if (quantity >= 1000000)
            {
                sb.Append((Math.Round(quantity / 1000000, 1)).ToString(System.Globalization.CultureInfo.InvariantCulture));
                sb.Append('M');
            }
            else if (quantity >= 1000)
            {
                sb.Append((Math.Round(quantity / 1000, 1)).ToString(System.Globalization.CultureInfo.InvariantCulture));
                sb.Append('K');
            }
            else
                sb.Append(decimal.Round(quantity, decimals).ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        else
        {
            sb.Append(quantity.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        return sb.ToString();
    }

    /// <summary>
    /// True when the cursor lies within near of the circle's outline, a ring around the radius, not
    /// anywhere inside the circle.
    /// </summary>
    public static bool IsOverCircle(this SKPoint mousePoint, SKPoint centerPoint, SKPoint radiusPoint, float near = 20)
    {
        var cursorDistance = float.Sqrt(float.Pow(centerPoint.X - mousePoint.X, 2) +
                                        float.Pow(centerPoint.Y - mousePoint.Y, 2));
        var radius = float.Sqrt(float.Pow(centerPoint.X - radiusPoint.X, 2) +
                                float.Pow(centerPoint.Y - radiusPoint.Y, 2));
        return float.Abs(cursorDistance - radius) < near;
    }

    /// <summary>
    /// Square, inclusive tolerance: each axis difference is checked separately, not the
    /// straight-line distance.
    /// </summary>
    public static bool IsNear(this SKPoint firstPoint, SKPoint secondPoint, float near)
    {
        var nearX = float.Abs(firstPoint.X - secondPoint.X) <= near;
        var nearY = float.Abs(firstPoint.Y - secondPoint.Y) <= near;
        return nearX && nearY;
    }

    /// <summary>
    /// Even-odd ray casting: each edge that straddles the point's Y and crosses left of it flips
    /// the result. Fewer than three vertices never enclose a point.
    /// </summary>
    public static bool IsInPolygon(this SKPoint point, params SKPoint[] p)
    {
        var result = false;
        var length = p.Length;
        var j = length - 1;
        for (var i = 0; i < length; i++)
        {
            if ((p[i].Y < point.Y && p[j].Y >= point.Y) || (p[j].Y < point.Y && p[i].Y >= point.Y))
            {
                if (p[i].X + (point.Y - p[i].Y) / (p[j].Y - p[i].Y) * (p[j].X - p[i].X) < point.X)
                {
                    result = !result;
                }
            }
            j = i;
        }

        return result;
    }

    /// <summary>
    /// Tests each consecutive pair as a segment and stops at the first hit. A list with fewer than
    /// two points gives false. The default tolerance here is 4 pixels, against 2 for the array
    /// overload.
    /// </summary>
    public static bool IsOverLines(this SKPoint p, List<PixelCoordinates> linePixels, float nearPixels = 4)
    {
        var result = false;
        var pixelsCount = linePixels.Count;
        for (var j = 0; j < pixelsCount - 1; j++)
        {
            result = IsOverLine(p, linePixels[j].Pixel, linePixels[j + 1].Pixel, nearPixels);
            if (result)
            {
                break;
            }
        }
        return result;
    }

    public static bool IsOverLines(this SKPoint p, SKPoint[] linePixels, float nearPixels = 2)
    {
        var result = false;
        var pixelsCount = linePixels.Length;
        for (var j = 0; j < pixelsCount - 1; j++)
        {
            result = IsOverLine(p, linePixels[j], linePixels[j + 1], nearPixels);
            if (result)
            {
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Projects p onto segment ab, clamps the projection to the segment, and compares the squared
    /// distance with the squared tolerance. A zero-length segment falls back to the box test of
    /// IsNear. Example: a(0,0), b(10,0), p(12,3) clamps to (10,0), and 13 ≤ 16 gives true.
    /// </summary>
    public static bool IsOverLine(this SKPoint p, SKPoint a, SKPoint b, float nearPixels = 4f)
    {
        float abx = b.X - a.X;
        float aby = b.Y - a.Y;
        float apx = p.X - a.X;
        float apy = p.Y - a.Y;

        float abLengthSquared = abx * abx + aby * aby;
        if (abLengthSquared <= float.Epsilon)
        {
            return IsNear(p, a, nearPixels);
        }

        float t = (apx * abx + apy * aby) / abLengthSquared;
        if (t < 0f)
        {
            t = 0f;
        }
        else if (t > 1f)
        {
            t = 1f;
        }

        float projX = a.X + t * abx;
        float projY = a.Y + t * aby;

        float deltaX = p.X - projX;
        float deltaY = p.Y - projY;
        return deltaX * deltaX + deltaY * deltaY <= nearPixels * nearPixels;
    }

    /// <summary>
    /// Same distance as GetLineWidth, computed in double precision.
    /// </summary>
    public static double GetDistanceBetweenPixels(SKPoint a, SKPoint b)
    {
        return double.Sqrt(double.Pow(b.X - a.X, 2)
                           + double.Pow(b.Y - a.Y, 2));
    }
}
