/*
 * Shows volume in base or quote currency; BaseCurrency, value 0, is the default.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Chart
{
    public enum NatrVolumeDisplayType
    {
        BaseCurrency,
        QuoteCurrency
    }
}
