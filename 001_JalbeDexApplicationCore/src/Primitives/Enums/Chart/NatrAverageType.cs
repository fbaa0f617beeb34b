/*
 * Picks one of four averaging methods; Ema, listed first, is 0 and the default.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Chart
{
    public enum NatrAverageType
    {
        Ema,
        Sma,
        Rma,
        Wma
    }
}
