/*
 * Order state kept locally: Default, Pending or TrailingActivationPrice.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Trade
{
    public enum LocalOrderState
    {
        Default,
        Pending,
        TrailingActivationPrice
    }
}
