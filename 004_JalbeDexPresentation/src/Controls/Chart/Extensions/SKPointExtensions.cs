using ScottPlot;
using SkiaSharp;

namespace JalbeDex.Presentation.Controls.Chart.Extensions;

public static class SKPointExtensions
{
    /// <summary>
    /// Extends the <see cref="PixelRect"/> class with the ability to calculate the intersection point between a ray and the rectangle's bounding box.
    /// </summary>
    /// <param name="pixelRect">The pixel rectangle.</param>
    /// <param name="rayOrigin">The origin of the ray.</param>
    /// <param name="rayDirection">The direction of the ray.</param>
    /// <returns>The intersection point, or null if none exists.</returns>
    public static SKPoint? GetLastSKPoint(this PixelRect pixelRect, SKPoint rayOrigin, SKPoint rayDirection)
    {
        // The rectangle is taken at the origin, so rayOrigin and rayDirection must be relative to
        // its top-left corner, not absolute pixels.
        var corners = new[]
        {
            new SKPoint(0, 0),
            new SKPoint(pixelRect.Width, 0),
            new SKPoint(pixelRect.Width, pixelRect.Height),
            new SKPoint(0, pixelRect.Height)
        };
        var intersectionPoints = new List<SKPoint>();

        for (var i = 0; i < 4; i++)
        {
            var intersection = GetRayIntersection(rayOrigin, rayDirection, corners[i], corners[(i + 1) % 4]);

            if (intersection != null)
            {
                intersectionPoints.Add(intersection.Value);
            }
        }

        if (intersectionPoints.Count <= 0)
        {
            return null;
        }

        // rayDirection is a second point on the ray, not a vector; comparing the X values tells
        // whether the ray heads left.
        if (rayOrigin.X > rayDirection.X)
        {
            return intersectionPoints.Last();
        }

        // Edges are tested top, right, bottom, left, and a ray through a corner hits two edges at
        // once, hence the choice by hit count.
        return intersectionPoints.Count switch
        {
            3 => intersectionPoints[1],
            4 => rayDirection.Y < rayOrigin.Y ? intersectionPoints[1] : intersectionPoints[2],
            _ => rayOrigin.X < 0 ? intersectionPoints.First() : intersectionPoints.Last()
        };
    }

    private static SKPoint? GetRayIntersection(SKPoint rayOrigin, SKPoint rayDirection, SKPoint segmentStart, SKPoint segmentEnd)
    {
        var segmentDirection = new SKPoint(segmentEnd.X - segmentStart.X, segmentEnd.Y - segmentStart.Y);

        // Calculate the determinant
        var determinant = segmentDirection.Y * (rayDirection.X - rayOrigin.X) -
                          segmentDirection.X * (rayDirection.Y - rayOrigin.Y);

        // Zero means the ray is parallel to the edge, which is then skipped.
        if (determinant == 0)
        {
            return null; // Lines are parallel
        }

        var t = -((rayOrigin.X - rayDirection.X) * (rayOrigin.Y - segmentStart.Y) -
                        (rayOrigin.Y - rayDirection.Y) * (rayOrigin.X - segmentStart.X)) / determinant;
        var u = (-segmentDirection.Y * rayOrigin.X + segmentDirection.X * rayOrigin.Y -
                     (-segmentStart.X * segmentEnd.Y + segmentStart.Y * segmentEnd.X)) / determinant;

        // The point comes from the ray parameter u; t, the position along the edge, is only
        // checked to be non-negative, not at most 1, so hits past the edge's end still count.
        return u >= 0 && t >= 0 ? new SKPoint(rayOrigin.X + (rayDirection.X - rayOrigin.X) * u, rayOrigin.Y + (rayDirection.Y - rayOrigin.Y) * u) : null;
    }

}
