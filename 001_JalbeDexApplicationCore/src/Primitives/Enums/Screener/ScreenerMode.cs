/*
 * Screener mode with a single member, Default, explicitly set to zero.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Screener
{
    public enum ScreenerMode
    {
        Default = 0
    }
}
