namespace JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;

public static class RateLimitHelper
{
    /// <summary>
    /// True when at least windowMs have passed since lastTick; otherwise false with the
    /// milliseconds still to wait. Ticks are Environment.TickCount64 values.
    /// </summary>
    public static bool TryAcquire(long lastTick, long now, int windowMs, out int remainingMs)
    {
        var elapsed = now - lastTick;
        if (elapsed >= windowMs)
        {
            remainingMs = 0;
            return true;
        }

        remainingMs = (int)(windowMs - elapsed);
        return false;
    }
}
