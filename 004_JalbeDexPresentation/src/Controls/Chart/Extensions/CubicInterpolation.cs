/*
 * Resamples a polyline of pixels into a smooth curve with a given number of points. The curve is
 * parameterised by cumulative chord length t, and x(t) and y(t) are interpolated separately with a
 * cubic spline. InterpolatePixels splits the points into coordinate arrays. The tuple overload
 * builds t and an even grid of target t values. The array overload evaluates each target on its
 * segment, using per-segment coefficients from ComputeDerivatives. The class keeps no state
 * between calls.
 */
using SkiaSharp;

namespace JalbeDex.Presentation.Controls.Chart.Extensions;

public class CubicInterpolation
{
    public SKPoint[] InterpolatePixels(SKPoint[] pixels, int count)
    {
        var x = new float[pixels.Length];
        var y = new float[pixels.Length];

        for (var i = 0; i < pixels.Length; i++)
        {
            x[i] = pixels[i].X;
            y[i] = pixels[i].Y;
        }

        // The result contains exactly count points, running from the first pixel to the last.
        var interpolated = Interpolate(x, y,  count);
        var points = new SKPoint[interpolated.xs.Length];

        for (var i = 0; i < interpolated.xs.Length; i++)
        {
            points[i] = new SKPoint(interpolated.xs[i],interpolated.ys[i]);
        }

        return points;
    }

    private (float[] xs, float[] ys) Interpolate(float[] xs, float[] ys, int pointsCount)
    {
        // InterpolatePixels always passes arrays of equal length, so this check fails only when
        // the method is reached another way.
        if (xs == null || ys == null || xs.Length != ys.Length)
            throw new ArgumentException(Localization.SharedResources.SharedResource.ContextDataChartCubicInterpolationSplineInterpolationRequiresEqualLengthArrays);

        var n = xs.Length;
        var t = new float[n];

        // t[i] is the distance along the polyline up to point i. For example, pixels
        // (0,0),(3,4),(3,10) give t = [0,5,11].
        for (var i = 1; i < n; i++)
        {
            var dx = xs[i] - xs[i - 1];
            var dy = ys[i] - ys[i - 1];
            var dist = MathF.Sqrt(dx * dx + dy * dy);
            t[i] = t[i - 1] + dist;
        }
        
        // Dividing by count-1 spreads the samples from 0 to the full length. For the example above
        // with count 3, step is 5.5 and the targets are [0,5.5,11]. An empty pixel array makes
        // Last() throw, and a single pixel fails later on xs[1].
        var step = t.Last() / (pointsCount - 1);
        var tInterp = Enumerable.Range(0, pointsCount).Select(i => i * step).ToArray();

   
        float[] interpXs = Interpolate(t, xs, tInterp);
        float[] interpYs = Interpolate(t, ys, tInterp);
        
        return (interpXs, interpYs);
    }

    private float[] Interpolate(float[] t, float[] y, float[] tInterp)
    {
        var (dy1, dy2) = ComputeDerivatives(t, y);

        var res = new float[tInterp.Length];

        for (var k = 0; k < res.Length; k++)
        {
            var i = 0;
            // This finds the first segment whose end reaches the target and stops at the last
            // segment, n-2. A target slightly past the end from float rounding is therefore
            // evaluated on the final segment. In the example, 5.5 lands on segment 1 with h=6 and
            // ss≈0.083.
            for (; i < t.Length - 2; i++)
            {
                if (tInterp[k] <= t[i + 1])
                    break;
            }

            var h = t[i + 1] - t[i];

            var ss = (tInterp[k] - t[i]) / h;
            // Linear blend between the two knots plus a cubic correction that is zero at both
            // ends, so each segment passes exactly through its knots.
            var interpY = ((1 - ss) * y[i]
                           + ss * y[i + 1]
                           + ss * (1 - ss) * (dy1[i] * (1 - ss) + dy2[i] * ss));

            res[k] = interpY;
        }

        return res;
    }

    /// <summary>
    /// Solves a tridiagonal system for the first derivative at every knot. The end rows impose a
    /// zero second derivative, giving a natural spline. Consecutive duplicate pixels give h = 0,
    /// which makes these divisions produce infinity or NaN.
    /// </summary>
    private (float[] dy1, float[] dy2) ComputeDerivatives(float[] xs, float[] ys)
    {
        var n = xs.Length;
        var dy1 = new float[n - 1];
        var dy2 = new float[n - 1];

        var b = new float[n];
        var d = new float[n];
        var dl = new float[n];
        var du = new float[n];

        var h = xs[1] - xs[0];
        du[0] = 1f / h;
        d[0] = 2f * du[0];
        b[0] = 3f * (ys[1] - ys[0]) / (h * h);

        for (var i = 1; i < n - 1; i++)
        {
            h = xs[i] - xs[i - 1];
            var h2 = xs[i + 1] - xs[i];
            dl[i] = 1f / h;
            du[i] = 1f / h2;
            d[i] = 2f * (dl[i] + du[i]);
            var dy = ys[i] - ys[i - 1];
            var dyNext = ys[i + 1] - ys[i];
            b[i] = 3f * (dy / (h * h) + dyNext / (h2 * h2));
        }

        h = xs[n - 1] - xs[n - 2];
        var dy3 = ys[n - 1] - ys[n - 2];
        dl[n - 1] = 1f / h;
        d[n - 1] = 2f * dl[n - 1];
        b[n - 1] = 3f * (dy3 / (h * h));

        // Forward sweep of the tridiagonal elimination: inter holds the reduced upper coefficients
        // and p the reduced right-hand side.
        var inter = new float[n];
        inter[0] = du[0] / d[0];

        for (var i = 1; i < n; i++)
        {
            inter[i] = du[i] / (d[i] - inter[i - 1] * dl[i]);
        }

        var p = new float[n];
        p[0] = b[0] / d[0];

        for (var i = 1; i < n; i++)
        {
            p[i] = (b[i] - p[i - 1] * dl[i]) / (d[i] - inter[i - 1] * dl[i]);
        }

        var res = new float[n];
        res[n - 1] = p[n - 1];

        // Back substitution yields the knot slopes, solved from the last knot to the first.
        for (var i = n - 2; i >= 0; i--)
        {
            res[i] = p[i] - inter[i] * res[i + 1];
        }

        for (var i = 1; i < n; i++)
        {
            h = xs[i] - xs[i - 1];
            var dy = ys[i] - ys[i - 1];

            // Slopes are turned into the two correction coefficients that Interpolate weights by
            // (1-ss) and ss.
            dy1[i - 1] = res[i - 1] * h - dy;
            dy2[i - 1] = -res[i] * h + dy;
        }

        return (dy1, dy2);
    }
}
