/*
 * Lists the groups an alert can belong to; Information, listed first, is 0 and the default value.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Alert
{
    public enum AlertGroupType
    {
        Information,
        Warning,
        Error,
        Screener,
        Signal,
    }
}
