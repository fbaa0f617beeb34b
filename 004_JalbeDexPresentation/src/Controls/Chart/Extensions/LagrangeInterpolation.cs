/*
 * Evaluates the straight line through (x1,y1) and (x2,y2) at x. For example, (0,0) and (2,4) give
 * 2 at x=1.
 */
namespace JalbeDex.Presentation.Controls.Chart.Extensions;

public class LagrangeInterpolation
{
    public float Interpolate(float x1, float y1, float x2, float y2, float x)
    {
        var numerator1 = (x - x2) / (x1 - x2);
        var numerator2 = (x - x1) / (x2 - x1);
        var result = y1 * numerator1 + y2 * numerator2;

        return result;
    }
}
