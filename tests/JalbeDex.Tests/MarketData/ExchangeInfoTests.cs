using CryptoExchange.Net.StandIn;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.Presentation.HostBuilders;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace JalbeDex.Tests.MarketData;

/// <summary>
/// ExchangeInfoService over the exchanges' info sub-services, as the program starts it: each exchange's instruments, read from the
/// stand-in exchange, become the pairs the terminal lists, searches and links across exchanges.
/// </summary>
public class ExchangeInfoTests
{
    /// <summary>
    /// Both Binance markets list INFOAUSDT with different tick sizes, so the assertions can tell
    /// which market each pair came from. Binance UsdFutures and Bybit Linear both come out as
    /// MarketType.Futures.
    /// </summary>
    [Fact]
    public async Task Instruments_of_each_exchange_are_listed_per_exchange_and_market()
    {
        StandInExchange.Get("Binance").Market("Spot").AddInstrument(new StandInInstrument { Symbol = "INFOAUSDT", BaseAsset = "INFOA", QuoteAsset = "USDT", TickSize = 0.01m, StepSize = 0.001m });
        StandInExchange.Get("Binance").Market("UsdFutures").AddInstrument(new StandInInstrument { Symbol = "INFOAUSDT", BaseAsset = "INFOA", QuoteAsset = "USDT", TickSize = 0.1m, StepSize = 0.01m });
        StandInExchange.Get("Bybit").Market("Spot").AddInstrument(new StandInInstrument { Symbol = "INFOBUSDT", BaseAsset = "INFOB", QuoteAsset = "USDT", TickSize = 0.01m, StepSize = 0.1m });
        StandInExchange.Get("Bybit").Market("Linear").AddInstrument(new StandInInstrument { Symbol = "INFOBUSDT", BaseAsset = "INFOB", QuoteAsset = "USDT", TickSize = 0.5m, StepSize = 1m });

        var service = await MarketDataHost.ExchangeInfoAsync();

        var binance = service.GetAllCurrencyPairs(CommonExchangeType.Binance);
        var bybit = service.GetAllCurrencyPairs(CommonExchangeType.Bybit);
        Assert.Contains(binance, p => p is { Symbol: "INFOAUSDT", MarketType: MarketType.Spot, TickSize: 0.01m });
        Assert.Contains(binance, p => p is { Symbol: "INFOAUSDT", MarketType: MarketType.Futures, TickSize: 0.1m });
        Assert.Contains(bybit, p => p is { Symbol: "INFOBUSDT", MarketType: MarketType.Spot });
        Assert.Contains(bybit, p => p is { Symbol: "INFOBUSDT", MarketType: MarketType.Futures, TickSize: 0.5m });
        // Pairs are kept per exchange: a Bybit-only symbol never shows up in Binance's list.
        Assert.DoesNotContain(binance, p => p.Symbol == "INFOBUSDT");
        // The lookup ignores case: a lower-case query returns the pair stored under the upper-case
        // symbol.
        Assert.Equal("INFOAUSDT", service.GetCurrencyPair("infoausdt", CommonExchangeType.Binance, MarketType.Futures)?.Symbol);
    }

    [Fact]
    public async Task A_pair_links_to_the_same_coin_on_other_exchanges_and_is_found_by_a_search_typed_on_the_russian_layout()
    {
        StandInExchange.Get("Binance").Market("Spot").AddInstrument(new StandInInstrument { Symbol = "LINKXUSDT", BaseAsset = "LINKX", QuoteAsset = "USDT" });
        StandInExchange.Get("Bybit").Market("Spot").AddInstrument(new StandInInstrument { Symbol = "LINKXUSDC", BaseAsset = "LINKX", QuoteAsset = "USDC" });
        StandInExchange.Get("Bybit").Market("Linear").AddInstrument(new StandInInstrument { Symbol = "1000LINKXUSDT", BaseAsset = "1000LINKX", QuoteAsset = "USDT" });

        var service = await MarketDataHost.ExchangeInfoAsync();
        // The null-forgiving operator makes a missing pair fail here, not later in the linking
        // call.
        var binancePair = service.GetCurrencyPair("LINKXUSDT", CommonExchangeType.Binance, MarketType.Spot)!;

        // Bybit has the coin only under another quote (spot) and with a multiplier prefix (futures): both still link.
        var linked = service.GetAllExchangesByCurrencyPair(binancePair);
        Assert.Contains(linked, l => l.Item1 is { ExchangeType: CommonExchangeType.Bybit, Symbol: "LINKXUSDC" } && l.Item2);
        // "LINKX" typed with the Russian layout on: д-ш-т-л-ч.
        var found = service.GetSearchedCurrencyPairs("дштлч", [CommonExchangeType.Binance], [MarketType.Spot]);
        // The search is limited to Binance spot, so only the Binance symbol can match.
        Assert.Contains(found, p => p.Symbol == "LINKXUSDT");
    }

    // The container 004's host builders build, started as InitializationManager starts it. Its configuration and availability are
    // MarketDataHost's (their own constructors fill collections through WPF); Phemex and Lighter, served over HTTP, are switched off.
    [Fact]
    public async Task The_programs_container_gives_an_exchange_info_service_that_finds_the_pairs_of_each_exchange()
    {
        // Kucoin's symbol keeps its hyphen; the lookup below must match it with the hyphen in
        // place.
        StandInExchange.Get("Binance").Market("UsdFutures").AddInstrument(new StandInInstrument { Symbol = "CONTBUSDT", BaseAsset = "CONTB", QuoteAsset = "USDT" });
        StandInExchange.Get("Kucoin").Market("Spot").AddInstrument(new StandInInstrument { Symbol = "CONTK-USDT", BaseAsset = "CONTK", QuoteAsset = "USDT" });
        // These two singletons are registered after AddServices. When a service type is registered
        // more than once, GetRequiredService returns the last registration, so they replace the
        // program's own.
        using var host = Host.CreateDefaultBuilder().AddServices()
            .ConfigureServices(services => services.AddSingleton(MarketDataHost.Configuration())
                .AddSingleton(s => MarketDataHost.Availability(s.GetRequiredService<ECC>())))
            .Build();
        // This must run before Initialize, or the service would try to reach Phemex and Lighter.
        foreach (var model in host.Services.GetRequiredService<ExchangeAvailabilityService>().ExchangeAvailabilityModels
                     .Where(m => m.ExchangeType is CommonExchangeType.Phemex or CommonExchangeType.Lighter))
            model.IsAvailable = false;

        var service = host.Services.GetRequiredService<ExchangeInfoService>();
        await service.Initialize();

        Assert.Equal("CONTBUSDT", service.GetCurrencyPair("contbusdt", CommonExchangeType.Binance, MarketType.Futures)?.Symbol);
        Assert.Equal("CONTK-USDT", service.GetCurrencyPair("contk-usdt", CommonExchangeType.Kucoin, MarketType.Spot)?.Symbol);
        // An unknown symbol yields null rather than an exception.
        Assert.Null(service.GetCurrencyPair("nocontusdt", CommonExchangeType.Binance, MarketType.Futures));
    }
}
