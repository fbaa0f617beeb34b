/*
 * Two response timings; OnRelease, at 0, is the default.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;

public enum MouseResponseType
{
    OnRelease,
    OnPress
}
