/*
 * Tags that filter a pair search by market type or exchange. AllMarketTypes (13) and AllExchanges
 * (14) sit between exchange tags, so values do not cluster by kind; the exchanges after them run
 * from Aster = 15 to Kraken = 22.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Application
{
    public enum PairSearchFilterTag
    {
        Spot,
        Futures,
        Binance,
        Bybit,
        Okx,
        Kucoin,
        Gate,
        Bitget,
        Mexc,
        Htx,
        Hyperliquid,
        Upbit,
        Bingx,
        AllMarketTypes,
        AllExchanges,
        Aster,
        Lighter,
        Bitmart,
        Blofin,
        Phemex,
        Coinbase,
        CryptoCom,
        Kraken
    }
}
