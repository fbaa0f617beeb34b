/*
 * Carries a subscription count clamped at zero. The setter turns any negative value into 0,
 * including one passed to the constructor.
 */
namespace JalbeDex.ApplicationCore.Primitives.Models.Trading;

public class MarketPriceSubscriptionParams
{
    private int _subscriptionCount;

    public int SubscriptionCount
    {
        get => _subscriptionCount;
        set => _subscriptionCount = value < 0 ? 0 : value;
    }

    public MarketPriceSubscriptionParams(int subscriptionCount)
    {
        SubscriptionCount = subscriptionCount;
    }
}
