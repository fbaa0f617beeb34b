/*
 * Pairs a pre-step and post-step delay: Default is 2000 ms then 750 ms, and Aggressive is zero for
 * both.
 */
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook.SubServices;

public readonly record struct BackfillPacing(TimeSpan PreDelay, TimeSpan PostDelay)
{
    public static BackfillPacing Default =>
        new(TimeSpan.FromMilliseconds(2000), TimeSpan.FromMilliseconds(750));

    public static BackfillPacing Aggressive =>
        new(TimeSpan.Zero, TimeSpan.Zero);
}
