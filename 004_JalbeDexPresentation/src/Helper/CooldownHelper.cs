/*
 * Checks whether a cooldown has passed between two timestamps and reports the time left.
 */
namespace JalbeDex.Presentation.Helper;

internal static class CooldownHelper
{
    internal const int DefaultCooldownSeconds = 60;
    internal static bool IsCooldownElapsed(long lastTimestamp, long currentTimestamp, int cooldown, out int remaining)
    {
        remaining = 0;

        // Zero means no earlier timestamp, so the cooldown counts as elapsed.
        if (lastTimestamp == 0)
        {
            return true;
        }

        var elapsed = currentTimestamp - lastTimestamp;

        if (elapsed >= cooldown)
        {
            return true;
        }

        // Cooldown 60 with 45 elapsed gives 15; the clamp keeps a false result at 1 or more.
        remaining = (int)Math.Clamp(cooldown - elapsed, 1, cooldown);
        return false;
    }
}
