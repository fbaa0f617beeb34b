/*
 * Screener method codes: Subscription is 30, the next three are 31 to 33, and AbortSession is 39.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Screener
{
    public enum ScreenerMethod
    {
        Subscription = 30,
        NewDensity,
        NewNotification,
        ChangeSettings,
        AbortSession = 39
    }
}
