/*
 * Marks the direction of a Fibonacci retracement; DownTrend is 0 and so the default.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Chart
{
    public enum FibonacciTrend
    {
        DownTrend,
        UpTrend
    }
}
