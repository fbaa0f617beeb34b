using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.TigerX;
using JalbeDex.ServerStandIn;
using Microsoft.AspNetCore.Builder;

namespace JalbeDex.Tests.Exchanges;

/// <summary>
/// One server stand-in for the whole test run, serving Phemex's, Lighter's and TigerX's routes on a free loopback port. Their clients read
/// their address settings once per process, so the settings are pointed at that port before any test runs (also sparing the
/// other tests that make these clients a call to the real exchanges); the stand-in starts when a test first feeds it.
/// </summary>
internal static class ExchangeStandIn
{
    private static int _port;
    private static readonly Lazy<Task<HttpClient>> Started = new(StartAsync);

    [ModuleInitializer]
    internal static void PointTheExchangeSettingsAtTheStandIn()
    {
        using var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        _port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Environment.SetEnvironmentVariable("JALBEDEX_PHEMEX_REST_URL", $"http://127.0.0.1:{_port}");
        Environment.SetEnvironmentVariable("JALBEDEX_PHEMEX_WS_URL", $"ws://127.0.0.1:{_port}/");
        Environment.SetEnvironmentVariable("JALBEDEX_LIGHTER_REST_URL", $"http://127.0.0.1:{_port}");
        Environment.SetEnvironmentVariable("JALBEDEX_LIGHTER_WS_URL", $"ws://127.0.0.1:{_port}/stream");
        Environment.SetEnvironmentVariable(TigerXApiBaseAddress.Setting, $"http://127.0.0.1:{_port}/tigerx");
    }

    private static async Task<HttpClient> StartAsync()
    {
        WebApplication server = StandInServer.Build(["--urls", $"http://127.0.0.1:{_port}"], withTestRoutes: true);
        await server.StartAsync();
        return new HttpClient { BaseAddress = new Uri(server.Urls.First() + "/") };
    }

    /// <summary>Feeds the exchange through the stand-in's test routes (markets, book, trades; TigerX's keys).</summary>
    public static async Task Feed(string exchange, string what, object body) =>
        (await (await Started.Value).PostAsJsonAsync($"test/exchanges/{exchange}/{what}", body)).EnsureSuccessStatusCode();
}
