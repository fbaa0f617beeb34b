using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using Binance.Net.Clients;
using Binance.Net.Objects.Options;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Credentials;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Proxy;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.ServerQueryServices;
using JalbeDex.Presentation.HostBuilders;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace JalbeDex.Tests.Presentation;

public class ExchangeClientProxyTests
{
    // The exchange clients registered through SetOptions take the account's proxies in turn, one per client built; when no proxy
    // can be had the failure is logged and the client is built without one.
    [Fact]
    public void ClientsBuiltThroughSetOptionsTakeTheAccountProxiesInTurn()
    {
        // The empty host sits between the two real ones, yet the expected hosts never include it,
        // so a proxy without a host is never handed out.
        using var provider = Services(withProxyUtility: true, "127.0.0.1", "", "127.0.0.2").BuildServiceProvider();

        // Three resolves must yield three differently proxied clients, so each resolve builds a
        // new client rather than reusing one.
        var hosts = Enumerable.Range(0, 3).Select(_ => provider.GetRequiredService<BinanceRestClient>().Proxy?.Host).ToList();

        Assert.Equal(["http://127.0.0.1", "http://127.0.0.2", "http://127.0.0.1"], hosts);
        // The socket client takes the next turn after the three REST clients (.1, .2, .1), so both
        // client types share one rotation.
        Assert.Equal("http://127.0.0.2", provider.GetRequiredService<BinanceSocketClient>().Proxy?.Host);
    }

    [Fact]
    public void AClientIsBuiltWithoutAProxyWhenNoneCanBeHad()
    {
        // No IAccountProxyUtility is registered, so no proxy can be had; resolving must still
        // succeed.
        using var provider = Services(withProxyUtility: false, "127.0.0.1").BuildServiceProvider();

        Assert.Null(provider.GetRequiredService<BinanceRestClient>().Proxy);
    }

    // The program's proxy check pings Binance through the proxy: against an address on this machine where nothing listens, the
    // connection is refused.
    [Fact]
    public async Task AProxyCheckAgainstAnAddressWhereNothingListensFails()
    {
        // Port 0 lets the OS choose a free port; stopping the listener leaves that port with
        // nothing listening on it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        using var host = Host.CreateDefaultBuilder().AddServices().Build();

        var result = await host.Services.GetRequiredService<ExchangeProxyService>()
            .ValidateProxy(CommonExchangeType.Binance, new ProxyConfigurationModel { Host = "127.0.0.1", Port = port });

        // Comparing against a fresh SocketException's message keeps the assertion independent of
        // how the platform words the error.
        Assert.Equal(new SocketException((int)SocketError.ConnectionRefused).Message, result.Value);
    }

    private static ServiceCollection Services(bool withProxyUtility, params string[] hosts)
    {
        var credentials = new CredentialsConfiguration();
        credentials.Load(new ExchangeCredentials([], hosts.Select(h => new ProxyConfigurationModel { Host = h }).ToList()));
        // Only _credentialsConfiguration is set on this constructor-less AppConfiguration;
        // everything else stays at its default.
        var configuration = (AppConfiguration)RuntimeHelpers.GetUninitializedObject(typeof(AppConfiguration));
        typeof(AppConfiguration).GetField("_credentialsConfiguration", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(configuration, credentials);

        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton(configuration);
        services.AddSingleton<CentralLogService>();
        if (withProxyUtility)
            services.AddSingleton<IAccountProxyUtility, AccountProxyUtility>();
        // The options delegate is empty: any proxy a client gets comes from the account's proxies,
        // not from these options.
        RestClientExchangeSetEncapsulation.SetOptions<BinanceRestClient, BinanceSocketClient, BinanceOptions>(services, _ => { });
        return services;
    }
}
