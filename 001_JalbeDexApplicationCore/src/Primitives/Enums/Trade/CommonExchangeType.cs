/*
 * Exchanges named in one shared enum, from Binance at 0 through BingXAI at 20. Values follow the
 * order of declaration, so inserting a member shifts the value of every member after it.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Trade
{
    public enum CommonExchangeType
    {
        Binance,
        Bybit,
        OKX,
        Kucoin,
        Gate,
        Bitget,
        Mexc,
        HTX,
        HyperLiquid,
        Upbit,
        BingX,
        Aster,
        Lighter,
        Bitmart,
        Blofin,
        Phemex,
        Kraken,
        CryptoCom,
        Coinbase,
        TigerX,
        BingXAI
    }
}
