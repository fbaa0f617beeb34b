using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading;
using Xunit;

namespace JalbeDex.Tests.Trading;

/// <summary>TradeSubServiceOperationsHelper.WithMarketQtyChunksAsync, as Binance and Aster split their market orders with it.</summary>
public class MarketQtyChunksTests
{
    [Fact]
    public async Task A_leftover_below_one_lot_step_is_dropped_when_the_pair_has_no_minimum_lot()
    {
        // Only the quantity split runs here. None of the null dependencies is touched by it.
        var helper = new TradeSubServiceOperationsHelper(null!, null!, null!, null!, null!, null!, null!,
            new TradingInformationContainer(null!, null!, null!, null!, null!), null!, null!, null!);
        var pair = new CurrencyPair
        {
            Status = CommonSymbolStatus.Trading,
            Symbol = "BTCUSDT",
            BaseAsset = "BTC",
            QuoteAsset = "USDT",
            ExchangeType = CommonExchangeType.Binance,
            MarketType = MarketType.Futures,
            MarketMaxLotFilter = 1m,
            LotQuantityStep = 1m
        };
        var chunks = new List<decimal>();

        // 2.5 with at most 1 per order gives two chunks of 1. The 0.5 left is below one step of 1
        // and is dropped.
        await helper.WithMarketQtyChunksAsync(pair, 2.5m, chunk =>
        {
            // Ends a loop that would go on adding chunks.
            if (chunks.Count == 10)
                throw new InvalidOperationException("More chunks than the quantity holds");
            chunks.Add(chunk);
            return Task.CompletedTask;
        });

        Assert.Equal([1m, 1m], chunks);
    }
}
