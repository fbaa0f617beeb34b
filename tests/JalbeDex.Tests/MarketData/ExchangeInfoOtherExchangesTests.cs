/*
 * ExchangeInfoService is built for one exchange at a time and checked to list an instrument added
 * to that exchange's StandInExchange market. ExchangeInfoAsync picks the exchange's info
 * sub-service, wraps it alone in an ExchangeInfoService and runs Initialize before any pair is
 * read. The theory covers a spot case, a futures case or both per exchange, each with a symbol
 * written in that exchange's own form. Two HTX swap tests check how a contract's symbol, display
 * symbol and minimum lot are read.
 */
using CryptoExchange.Net.StandIn;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace JalbeDex.Tests.MarketData;

/// <summary>
/// ExchangeInfoService over each of the other exchanges' info sub-services: an instrument in the stand-in exchange's market
/// becomes a pair listed under that exchange and market type.
/// </summary>
public class ExchangeInfoOtherExchangesTests
{
    /// <summary>
    /// The columns are the program's exchange, the StandInExchange name and market name (spelled as
    /// the library has them, such as BloFin and BitMart), the expected market type, the base and
    /// quote assets, and the symbol in the exchange's form, for example Kraken futures'
    /// "PF_OKRFUUSD" or HTX spot's lower-case "ohxspusdt".
    /// </summary>
    [Theory]
    [InlineData(CommonExchangeType.HyperLiquid, "HyperLiquid", "Spot", MarketType.Spot, "OHLSP", "USDC", "OHLSP/USDC")]
    [InlineData(CommonExchangeType.HyperLiquid, "HyperLiquid", "Futures", MarketType.Futures, "OHLFU", "USDC", "OHLFU")]
    [InlineData(CommonExchangeType.Blofin, "BloFin", "Futures", MarketType.Futures, "OBFFU", "USDT", "OBFFU-USDT")]
    [InlineData(CommonExchangeType.Kraken, "Kraken", "Spot", MarketType.Spot, "OKRSP", "USD", "OKRSP/USD")]
    [InlineData(CommonExchangeType.Kraken, "Kraken", "Futures", MarketType.Futures, "OKRFU", "USD", "PF_OKRFUUSD")]
    [InlineData(CommonExchangeType.Aster, "Aster", "Spot", MarketType.Spot, "OASSP", "USDT", "OASSPUSDT")]
    [InlineData(CommonExchangeType.Aster, "Aster", "Futures", MarketType.Futures, "OASFU", "USDT", "OASFUUSDT")]
    [InlineData(CommonExchangeType.Upbit, "Upbit", "Spot", MarketType.Spot, "OUPSP", "KRW", "KRW-OUPSP")]
    [InlineData(CommonExchangeType.HTX, "HTX", "Spot", MarketType.Spot, "OHXSP", "USDT", "ohxspusdt")]
    [InlineData(CommonExchangeType.HTX, "HTX", "UsdtFutures", MarketType.Futures, "OHXFU", "USDT", "OHXFU-USDT")]
    [InlineData(CommonExchangeType.Bitmart, "BitMart", "Spot", MarketType.Spot, "OBMSP", "USDT", "OBMSP_USDT")]
    [InlineData(CommonExchangeType.Bitmart, "BitMart", "UsdFutures", MarketType.Futures, "OBMFU", "USDT", "OBMFUUSDT")]
    [InlineData(CommonExchangeType.BingX, "BingX", "Spot", MarketType.Spot, "OBXSP", "USDT", "OBXSP-USDT")]
    [InlineData(CommonExchangeType.BingX, "BingX", "PerpetualFutures", MarketType.Futures, "OBXFU", "USDT", "OBXFU-USDT")]
    [InlineData(CommonExchangeType.CryptoCom, "CryptoCom", "Spot", MarketType.Spot, "OCCSP", "USD", "OCCSP_USD")]
    [InlineData(CommonExchangeType.CryptoCom, "CryptoCom", "Perpetual", MarketType.Futures, "OCCFU", "USD", "OCCFUUSD-PERP")]
    [InlineData(CommonExchangeType.Coinbase, "Coinbase", "Spot", MarketType.Spot, "OCBSP", "USD", "OCBSP-USD")]
    public async Task An_instrument_of_the_exchange_is_listed_under_that_exchange_and_market(
        CommonExchangeType exchange, string standIn, string market, MarketType marketType, string baseAsset, string quoteAsset, string symbol)
    {
        var standInMarket = StandInExchange.Get(standIn).Market(market);
        // Each case uses a base asset of its own, so a match below can only come from this
        // instrument.
        standInMarket.AddInstrument(new StandInInstrument { Symbol = symbol, BaseAsset = baseAsset, QuoteAsset = quoteAsset, TickSize = 0.01m, StepSize = 0.1m });
        standInMarket.SetLastPrice(symbol, 2m);

        var service = await ExchangeInfoAsync(exchange);

        // The base asset is compared without regard to case, so a sub-service that changes the
        // asset's case still matches.
        Assert.Contains(service.GetAllCurrencyPairs(exchange), p => string.Equals(p.BaseAsset, baseAsset, StringComparison.OrdinalIgnoreCase) && p.MarketType == marketType);
    }

    [Fact]
    public async Task An_HTX_swap_contract_takes_its_base_and_quote_from_the_contract_code()
    {
        StandInExchange.Get("HTX").Market("UsdtFutures")
            .AddInstrument(new StandInInstrument { Symbol = "OHXQ-USDT", BaseAsset = "OHXQ", QuoteAsset = "USDT", TickSize = 0.01m, StepSize = 1m });

        var service = await ExchangeInfoAsync(CommonExchangeType.HTX);

        // The exchange symbol keeps its dash while the display symbol drops it, so "OHXQ-USDT"
        // becomes "OHXQUSDT"; the quote is compared without regard to case.
        Assert.Contains(service.GetAllCurrencyPairs(CommonExchangeType.HTX),
            p => p is { Symbol: "OHXQ-USDT", DisplaySymbol: "OHXQUSDT", MarketType: MarketType.Futures } && string.Equals(p.QuoteAsset, "USDT", StringComparison.OrdinalIgnoreCase));
    }

    [Fact]
    public async Task An_HTX_swap_contract_takes_one_contract_as_its_minimum_lot()
    {
        // No StepSize is given, only a ContractSize of 0.001, so the minimum lot checked below has
        // to come from the size of one contract.
        StandInExchange.Get("HTX").Market("UsdtFutures")
            .AddInstrument(new StandInInstrument { Symbol = "OHXL-USDT", BaseAsset = "OHXL", QuoteAsset = "USDT", TickSize = 0.1m, ContractSize = 0.001m });

        var service = await ExchangeInfoAsync(CommonExchangeType.HTX);

        Assert.Contains(service.GetAllCurrencyPairs(CommonExchangeType.HTX), p => p is { Symbol: "OHXL-USDT", MinLotFilter: 0.001m });
    }

    private static async Task<ExchangeInfoService> ExchangeInfoAsync(CommonExchangeType exchange)
    {
        var ecc = MarketDataHost.Ecc();
        var availability = MarketDataHost.Availability(ecc);
        // Any exchange without an arm of its own falls to the Coinbase sub-service, and the
        // theory's Coinbase case relies on that.
        IExchangeInfoService subService = exchange switch
        {
            CommonExchangeType.HyperLiquid => new HyperLiquidInfoSubService(availability, ecc, NullLogger<HyperLiquidInfoSubService>.Instance),
            CommonExchangeType.Blofin => new BlofinInfoSubService(availability, ecc, NullLogger<BlofinInfoSubService>.Instance),
            CommonExchangeType.Kraken => new KrakenInfoSubService(availability, ecc, NullLogger<KrakenInfoSubService>.Instance),
            CommonExchangeType.Aster => new AsterInfoSubService(availability, ecc, NullLogger<AsterInfoSubService>.Instance),
            CommonExchangeType.Upbit => new UpbitInfoSubService(availability, ecc, NullLogger<UpbitInfoSubService>.Instance),
            CommonExchangeType.HTX => new HTXInfoSubService(availability, ecc, NullLogger<HTXInfoSubService>.Instance),
            CommonExchangeType.Bitmart => new BitmartInfoSubService(availability, ecc, NullLogger<BitmartInfoSubService>.Instance),
            CommonExchangeType.BingX => new BingXInfoSubService(availability, ecc, NullLogger<BingXInfoSubService>.Instance),
            CommonExchangeType.CryptoCom => new CryptoComInfoSubService(availability, ecc, NullLogger<CryptoComInfoSubService>.Instance),
            _ => new CoinbaseInfoSubService(availability, ecc, NullLogger<CoinbaseInfoSubService>.Instance),
        };
        // Only the one sub-service is passed, so every pair read back comes from that exchange.
        var service = new ExchangeInfoService(MarketDataHost.Configuration(), availability, [subService], NullLogger<ExchangeInfoService>.Instance);
        // Initialize loads the pairs, and GetAllCurrencyPairs is read only after it completes.
        await service.Initialize();
        return service;
    }
}
