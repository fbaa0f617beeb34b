using Binance.Net.Clients;
using CryptoExchange.Net.StandIn;
using Xunit;

namespace JalbeDex.Tests.Exchanges;

/// <summary>The project's Retry driving the Binance clients, which answer from the stand-in exchange.</summary>
public class BinanceExchangeTests
{
    [Fact]
    public async Task Ticker_unknown_to_the_exchange_is_retried_until_the_exchange_has_it()
    {
        var futures = StandInExchange.Get("Binance").Market("UsdFutures");
        var attempts = 0;

        var result = await JalbeDex.ApplicationCore.Retry.Retry.Until(
            "ticker",
            () =>
            {
                // The ticker exists only from the second client on. The first attempt fails, the
                // second succeeds, and maxAttempts 3 leaves one attempt spare.
                if (++attempts == 2)
                    futures.SetLastPrice("RETRYUSDT", 42m);
                // The factory runs once per attempt, so attempts counts tries.
                return new BinanceRestClient();
            },
            (client, ct) => client.UsdFuturesApi.ExchangeData.GetTickerAsync("RETRYUSDT", ct),
            r => r.Success,
            null,
            r => r.Error?.ToString() ?? string.Empty,
            null,
            maxAttempts: 3);

        Assert.Equal(2, attempts);
        Assert.True(result.Success);
        Assert.Equal(42m, result.Data.LastPrice);
    }
}
