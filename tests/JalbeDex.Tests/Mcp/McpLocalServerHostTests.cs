/*
 * McpLocalServerHost is started as the program starts it: built over a service provider, then
 * switched on by setting EnableMcpLocalServer on the shared configuration, after which it listens
 * in the background on the configured loopback port. ApplicationServicesAsync supplies the
 * services the tools read, built over StandInExchange Binance markets, and fills the rest with
 * objects made without constructors. Each test waits with PostUntilListeningAsync until the port
 * answers. It then uses raw HTTP posts to see 401 for a missing or wrong bearer token, or an MCP
 * client sending the token to call tools and parse their JSON text. The third test blocks the port
 * first, frees it, and changes the token to show that the enabled host starts again.
 */
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using Binance.Net.Clients;
using Binance.Net.Interfaces.Clients;
using CryptoExchange.Net.StandIn;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.McpLocal;
using JalbeDex.ApplicationCore.Configurations.Screener;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Screener;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Requests.AggTradeService;
using JalbeDex.DataAccessLayer.Factories;
using JalbeDex.DataAccessLayer.Managers;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.SubServices;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Funding;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Screener;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Watchlist;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter;
using JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Phemex;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;
using JalbeDex.DataAccessLayer.SystemServices;
using JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Hosting;
using JalbeDex.Tests.DataAccessLayer;
using JalbeDex.Tests.MarketData;
using Lorvinor.Aggtrades;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;
using Xunit;

namespace JalbeDex.Tests.Mcp;

/// <summary>
/// The MCP local host as the program starts it: turning EnableMcpLocalServer on serves the tools on the configured
/// loopback port, behind the bearer token, and the tools answer from the application's services.
/// </summary>
public class McpLocalServerHostTests
{
    [Fact]
    public async Task Enabled_host_serves_its_tools_from_the_services_to_a_client_with_the_token_and_refuses_calls_without_it()
    {
        var spot = StandInExchange.Get("Binance").Market("Spot");
        spot.AddInstrument(new StandInInstrument { Symbol = "MCPBUSDT", BaseAsset = "MCPB", QuoteAsset = "USDT" });
        // Bids of 2 at 100 and 1 at 99, and one ask of 3 at 101, which the order book assertions
        // read back.
        spot.SetBook("MCPBUSDT", [(100m, 2m), (99m, 1m)], [(101m, 3m)]);
        // Two minutes back, so a 1m candle closing at 100 is in the history the candles tool
        // returns.
        spot.AddTrade("MCPBUSDT", 100m, 1m, StandInSide.Buy, DateTime.UtcNow.AddMinutes(-2));
        var futures = StandInExchange.Get("Binance").Market("UsdFutures");
        futures.AddInstrument(new StandInInstrument { Symbol = "MCPFUSDT", BaseAsset = "MCPF", QuoteAsset = "USDT" });
        var port = FreeLoopbackPort();
        var appConfiguration = AppConfigurationWithMcpSettingsOnly();
        appConfiguration.McpLocalConfiguration.McpLocalPort = port;
        appConfiguration.McpLocalConfiguration.McpLocalBearerToken = "mcp-test-token";
        var root = await ApplicationServicesAsync(appConfiguration);
        // The host is built while the flag is still off, and setting it on the next line is what
        // starts it.
        await using var host = new McpLocalServerHost(NullLogger<McpLocalServerHost>.Instance, root, appConfiguration);
        appConfiguration.McpLocalConfiguration.EnableMcpLocalServer = true;
        var endpoint = new Uri($"http://127.0.0.1:{port}/mcp");
        using var http = new HttpClient();
        var withoutToken = await PostUntilListeningAsync(http, endpoint, null);
        // This token differs from the configured one only in case, and the assertion expects 401
        // for it as well.
        var wrongToken = await PostUntilListeningAsync(http, endpoint, "Bearer MCP-TEST-TOKEN");

        await using var client = await McpClient.CreateAsync(new HttpClientTransport(new HttpClientTransportOptions
        {
            Endpoint = endpoint,
            TransportMode = HttpTransportMode.StreamableHttp,
            AdditionalHeaders = new Dictionary<string, string> { ["Authorization"] = "Bearer mcp-test-token" },
        }));
        var tools = (await client.ListToolsAsync()).Select(t => t.Name).ToList();
        var book = await CallAsync(client, "get_order_book", new() { ["exchange"] = "Binance", ["marketType"] = "Spot", ["displaySymbol"] = "MCPBUSDT" });
        var candles = await CallAsync(client, "get_candles", new() { ["exchange"] = "Binance", ["market"] = "spot", ["symbol"] = "MCPBUSDT", ["interval"] = "1m" });
        // Called directly rather than through CallAsync, so the result's IsError can be read
        // instead of its content being parsed.
        var unknownInterval = await client.CallToolAsync("get_candles",
            new Dictionary<string, object?> { ["exchange"] = "Binance", ["market"] = "spot", ["symbol"] = "MCPBUSDT", ["interval"] = "7x" });
        // The funding stream reports the mark price while the tool's one-shot subscription waits for it.
        using var feeding = new CancellationTokenSource();
        // Sets the last price every 20 ms until cancelled, so a mark price arrives whenever the
        // tool's subscription opens.
        var feed = Task.Run(async () =>
        {
            while (!feeding.IsCancellationRequested)
            {
                futures.SetLastPrice("MCPFUSDT", 7m);
                await Task.Delay(20);
            }
        });
        var funding = await CallAsync(client, "get_funding", new() { ["exchange"] = "Binance", ["displaySymbol"] = "MCPFUSDT" });
        feeding.Cancel();
        // Awaiting the loop lets it end before the services it writes to are disposed.
        await feed;

        Assert.Equal(HttpStatusCode.Unauthorized, withoutToken);
        Assert.Equal(HttpStatusCode.Unauthorized, wrongToken);
        // The names are sorted, so the tool list is checked as exactly these twelve in any order.
        Assert.Equal(
            ["get_auto_levels", "get_candles", "get_funding", "get_heatmap_densities", "get_heatmap_snapshot", "get_open_interest",
             "get_order_book", "get_quote_snapshot", "get_screener_densities", "get_screener_densities_snapshot", "read_price_rsi_snapshot",
             "reading_autolevel"],
            tools.Order());
        // Bids come back best first, 100 then 99.
        Assert.Equal([100m, 99m], book.GetProperty("bids").EnumerateArray().Select(l => l.GetProperty("price").GetDecimal()));
        Assert.Equal(3m, book.GetProperty("asks")[0].GetProperty("quantity").GetDecimal());
        Assert.Equal("1m", candles.GetProperty("interval").GetString());
        Assert.Contains(candles.GetProperty("bars").EnumerateArray(), bar => bar.GetProperty("close").GetDecimal() == 100m);
        Assert.True(unknownInterval.IsError);
        Assert.Equal(7m, funding.GetProperty("mark_price").GetDecimal());
    }

    [Fact]
    public async Task Screener_densities_asked_with_an_empty_display_symbol_come_back_unfiltered_by_symbol_and_a_snapshot_of_asks_gives_asks()
    {
        var pair = new CurrencyPair
        {
            Status = CommonSymbolStatus.Trading, Symbol = "MCPSUSDT", BaseAsset = "MCPS", QuoteAsset = "USDT",
            ExchangeType = CommonExchangeType.Binance, MarketType = MarketType.Futures, TickSize = 0.1m
        };
        // Only Binance futures is switched on, with notifications off, a fixed minimal volume of
        // 100,000, and the distance, erosion and live-time settings set to 0.
        var screenerConfiguration = new ScreenerGenericConfiguration();
        var market = screenerConfiguration.GetMarketConfiguration(CommonExchangeType.Binance, MarketType.Futures)!;
        market.IsEnabled = true;
        market.IsNotificationsEnabled = false;
        market.UseHardcodedVolume = false;
        market.MinimalVolume = 100_000;
        market.MaxDistanceFromSpread = 0;
        market.DensityErosionTime = 0;
        market.VolumeLiveTime = 0;
        var book = new ScreenerBook(screenerConfiguration, null!);
        // The first list's update, priced 90,000 and flagged true, is the one the assertions find
        // as the only bid; the second, priced 95,000 and flagged false, is found as the only ask.
        await book.ProcessScreenerUpdate(([new ScreenerUpdate(pair, 90_000, 250_000, 250_000 / 90_000m, 0.01m, DateTime.UtcNow.AddMinutes(-5), true, 0, 0, 0, 0, 0)],
            [new ScreenerUpdate(pair, 95_000, 250_000, 250_000 / 95_000m, 0.01m, DateTime.UtcNow.AddMinutes(-5), false, 0, 0, 0, 0, 0)]));
        // ScreenerService is made without its constructor and given this book through its private
        // screenerBook field, so the screener tools read this book.
        var screener = Uninitialized<ScreenerService>();
        typeof(ScreenerService).GetField("screenerBook", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(screener, book);
        var port = FreeLoopbackPort();
        var appConfiguration = AppConfigurationWithMcpSettingsOnly();
        appConfiguration.McpLocalConfiguration.McpLocalPort = port;
        appConfiguration.McpLocalConfiguration.McpLocalBearerToken = "mcp-test-token";
        await using var host = new McpLocalServerHost(NullLogger<McpLocalServerHost>.Instance,
            await ApplicationServicesAsync(appConfiguration, screener), appConfiguration);
        appConfiguration.McpLocalConfiguration.EnableMcpLocalServer = true;
        var endpoint = new Uri($"http://127.0.0.1:{port}/mcp");
        using var http = new HttpClient();
        // Only waits for the host to listen; the returned status is not checked here.
        await PostUntilListeningAsync(http, endpoint, null);

        await using var client = await McpClient.CreateAsync(new HttpClientTransport(new HttpClientTransportOptions
        {
            Endpoint = endpoint,
            TransportMode = HttpTransportMode.StreamableHttp,
            AdditionalHeaders = new Dictionary<string, string> { ["Authorization"] = "Bearer mcp-test-token" },
        }));
        // An empty display symbol is expected to return densities of every symbol, here the single
        // bid.
        var densities = await CallAsync(client, "get_screener_densities", new() { ["displaySymbol"] = "" });
        // Null exchange and market type with the level "newasks"; the result must hold the ask and
        // no bids.
        var asks = await CallAsync(client, "get_screener_densities_snapshot", new() { ["exchange"] = null, ["marketType"] = null, ["level"] = "newasks" });

        Assert.Equal(90_000m, Assert.Single(densities.GetProperty("bids").EnumerateArray()).GetProperty("price").GetDecimal());
        Assert.Empty(asks.GetProperty("bids").EnumerateArray());
        Assert.Equal(95_000m, Assert.Single(asks.GetProperty("asks").EnumerateArray()).GetProperty("price").GetDecimal());
    }

    [Fact]
    public async Task Host_whose_port_was_taken_serves_when_started_again_after_the_port_is_free()
    {
        // Port 0 lets the system choose a free port, which this listener keeps occupied while the
        // host makes its first start.
        var blocker = new TcpListener(IPAddress.Loopback, 0);
        blocker.Start();
        var port = ((IPEndPoint)blocker.LocalEndpoint).Port;
        var appConfiguration = AppConfigurationWithMcpSettingsOnly();
        appConfiguration.McpLocalConfiguration.McpLocalPort = port;
        appConfiguration.McpLocalConfiguration.McpLocalBearerToken = "mcp-test-token";
        await using var host = new McpLocalServerHost(NullLogger<McpLocalServerHost>.Instance,
            await ApplicationServicesAsync(appConfiguration), appConfiguration);
        appConfiguration.McpLocalConfiguration.EnableMcpLocalServer = true;
        // The first start fails to bind; its run ends before the port is let go.
        var runTask = typeof(McpLocalServerHost).GetField("_runTask", BindingFlags.Instance | BindingFlags.NonPublic)!;
        // Waits up to about 5 seconds for the failed run's task to complete; a null or non-Task
        // field value also ends the wait.
        for (var i = 0; i < 500 && runTask.GetValue(host) is Task { IsCompleted: false }; i++)
            await Task.Delay(10);
        // The port is freed only after the failed run has ended, so the host cannot have bound it
        // on its first try.
        blocker.Stop();

        // A new token restarts the enabled server.
        appConfiguration.McpLocalConfiguration.McpLocalBearerToken = "mcp-other-token";
        using var http = new HttpClient();
        // A 401 shows that the host is listening again and checking the bearer token.
        var withoutToken = await PostUntilListeningAsync(http, new Uri($"http://127.0.0.1:{port}/mcp"), null);

        Assert.Equal(HttpStatusCode.Unauthorized, withoutToken);
    }

    private static async Task<JsonElement> CallAsync(McpClient client, string tool, Dictionary<string, object?> arguments)
    {
        // CallAsync expects exactly one text block in the result and parses it as JSON; Single
        // throws if there are none or several.
        var result = await client.CallToolAsync(tool, arguments);
        return JsonDocument.Parse(result.Content.OfType<TextContentBlock>().Single().Text).RootElement;
    }

    // The services the tools read, as the program has them: exchange info, funding, order books and Binance charts over the
    // stand-in exchange; the services these tools do not read are made without their constructors.
    private static async Task<ServiceProvider> ApplicationServicesAsync(AppConfiguration appConfiguration, ScreenerService? screener = null)
    {
        // One ecc, availability and exchange-info service are shared by all the services below, so
        // they read the same exchanges.
        var ecc = MarketDataHost.Ecc();
        var availability = MarketDataHost.Availability(ecc);
        var exchangeInfo = await MarketDataHost.ExchangeInfoAsync(ecc);
        // Services made with Uninitialized hold only default field values. A screener passed in
        // takes the place of the uninitialized one.
        return new ServiceCollection()
            .AddSingleton(appConfiguration)
            .AddSingleton(exchangeInfo)
            .AddSingleton<IFundingService>(new FundingService(ecc, exchangeInfo, new WatchlistNotifier(), NullLogger<FundingService>.Instance))
            .AddSingleton(new OrderBookFactory(
                Uninitialized<ConnectionsConfigurationService>(), NullLoggerFactory.Instance, ecc,
                new LighterMarketDataClient(NullLogger<LighterMarketDataClient>.Instance, availability, ecc),
                new PhemexMarketDataClient(NullLogger<PhemexMarketDataClient>.Instance, availability, ecc)))
            .AddSingleton<IExchangeChartServiceFactory>(new ExchangeChartServiceFactory(new BinanceCharts(), exchangeInfo))
            .AddSingleton(Inert<IHeatmapServiceFactory>.Create())
            .AddSingleton(Inert<IOpenInterestService>.Create())
            .AddSingleton(Uninitialized<AppConfigurationManager>())
            .AddSingleton(Uninitialized<WatchlistFiltersService>())
            .AddSingleton(Uninitialized<PriceUpdater>())
            .AddSingleton(screener ?? Uninitialized<ScreenerService>())
            .AddSingleton(Uninitialized<AutoLevelsService>())
            .AddSingleton(Uninitialized<AutoLevelsCalculator>())
            .BuildServiceProvider();
    }

    // The program's Binance chart sub-service, on the clients directly (see ChartTests).
    private sealed class BinanceCharts : IExchangeChartSubServiceBuilder
    {
        /// <summary>
        /// Each Create builds a new gateway and new clients, so every chart the tools open has its
        /// own.
        /// </summary>
        public IExchangeChartSubService Create(CurrencyPair currencyPair, string interval) => new BinanceChartSubService(
            new DirectGateway<IBinanceRestClient, IBinanceSocketClient>(new BinanceRestClient(), new BinanceSocketClient()),
            new AggTradeClient(new AggTradeFeed.AggTradeFeedClient(new UnopenedChannel()), new AggTradeGrpcOptions(), new Authenticator()),
            NullLogger<IExchangeChartSubService>.Instance);
    }

    /// <summary>
    /// GetUninitializedObject skips every constructor, leaving each field at its default.
    /// </summary>
    private static T Uninitialized<T>() => (T)RuntimeHelpers.GetUninitializedObject(typeof(T));

    private static int FreeLoopbackPort()
    {
        // Binding port 0 lets the system pick a free port; the listener is stopped at once so the
        // host can bind that port later.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // The host starts in the background once enabled; the first POST waits until it listens.
    private static async Task<HttpStatusCode> PostUntilListeningAsync(HttpClient http, Uri endpoint, string? authorization)
    {
        // Loops until any response arrives; every status, 401 included, ends the loop.
        for (var attempt = 0; ; attempt++)
        {
            // A JSON-RPC tools/list request, posted as the body an MCP endpoint takes.
            using var request = new HttpRequestMessage(HttpMethod.Post, endpoint)
            {
                Content = new StringContent("{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"tools/list\"}", Encoding.UTF8, "application/json"),
            };
            // TryAddWithoutValidation passes the value through as given, without parsing it as an
            // authorization header.
            if (authorization is not null)
                request.Headers.TryAddWithoutValidation("Authorization", authorization);
            try
            {
                using var response = await http.SendAsync(request);
                return response.StatusCode;
            }
            catch (HttpRequestException) when (attempt < 100)
            {
                // Retries every 50 ms while nothing listens. On the 101st attempt the exception
                // filter is false and the HttpRequestException propagates, after about 5 seconds.
                await Task.Delay(50);
            }
        }
    }

    // AppConfiguration's other areas (hotkeys, themes) need WPF, which can't load here; the host reads only McpLocalConfiguration.
    internal static AppConfiguration AppConfigurationWithMcpSettingsOnly()
    {
        // Made without its constructor, so every other field stays null or default.
        var appConfiguration = (AppConfiguration)RuntimeHelpers.GetUninitializedObject(typeof(AppConfiguration));
        // Sets the private field behind McpLocalConfiguration to a fresh default configuration,
        // which each test then edits.
        typeof(AppConfiguration).GetField("_mcpLocalConfiguration", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(appConfiguration, new McpLocalConfiguration());
        return appConfiguration;
    }
}
