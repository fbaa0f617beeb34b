using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Cerberus;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Requests.Profile;
using JalbeDex.DataAccessLayer.Services.CerberusService;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Binance;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.ProfileServices;
using JalbeDex.DataAccessLayer.Services.ServerQueryServices;
using JalbeDex.ServerStandIn;
using Microsoft.AspNetCore.Builder;
using Xunit;
using System.Runtime.CompilerServices;
using System.Text.Json;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Screener;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Services.Save;
using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.DataAccessLayer.Managers;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.Tests.MarketData;

namespace JalbeDex.Tests.DataAccessLayer;

/// <summary>The product server stand-in on a free loopback port, with its test hooks (mailbox).</summary>
public sealed class ProductServerFixture : IAsyncLifetime
{
    private WebApplication? _server;
    public Uri Address { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        // Port 0 lets the OS pick a free port. The test routes, such as the mailbox, exist only
        // with withTestRoutes.
        _server = StandInServer.Build(["--urls", "http://127.0.0.1:0"], withTestRoutes: true);
        await _server.StartAsync();
        // Urls holds the real port only after start. The trailing slash makes segment URIs combine
        // under the address instead of replacing its last segment.
        Address = new Uri(_server.Urls.First() + "/");
    }

    public async Task DisposeAsync() => await _server!.DisposeAsync();

    /// <summary>A client for one of the server's path segments, as 004's typed clients are built.</summary>
    public HttpClient Client(string segment) => new() { BaseAddress = new Uri(Address, segment) };
}

public class ProductServerTests(ProductServerFixture server) : IClassFixture<ProductServerFixture>
{
    private ServerAuthenticationService Authentication() =>
        new(new ServerHttpClient(server.Client("as/"), new RecordingLogger<ServerHttpClient>()), new RecordingLogger<ServerAuthenticationService>());

    private async Task<string> MailedCode(string email)
    {
        // The mailbox route returns the code the server mailed to this address, standing in for
        // the user reading their mail.
        var mail = await server.Client("").GetFromJsonAsync<Dictionary<string, string>>($"test/mail?email={Uri.EscapeDataString(email)}");
        return mail!["code"];
    }

    /// <summary>
    /// Registration, verification with the mailed code and login must run in this order. Only a
    /// verified account can log in and get a bearer token.
    /// </summary>
    private async Task<string> RegisteredToken(string email)
    {
        var authentication = Authentication();
        var registered = await authentication.Register(email, "trader", "secret-1");
        Assert.Equal(HttpStatusCode.OK, registered.StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await authentication.VerifyUser(email, await MailedCode(email))).StatusCode);
        var login = await authentication.Login(email, "secret-1");
        Assert.Equal(HttpStatusCode.OK, login.StatusCode);
        Assert.False(string.IsNullOrEmpty(login.Authorization));
        return login.Authorization!;
    }

    [Fact]
    public async Task Cerberus_levels_are_kept_per_account_on_the_server()
    {
        // Each test registers its own address, so tests sharing the fixture's server do not see
        // each other's accounts.
        var token = await RegisteredToken("cerberus@example.test");
        var client = server.Client("lcs/");
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        var cerberus = new CerberusService(client, new RecordingLogger<CerberusStatus>());

        var created = await cerberus.StartCerberus(new CerberusLevel
        {
            Pair = "BTCUSDT",
            ExchangeType = CommonExchangeType.Binance,
            MarketType = MarketType.Futures,
            PriceLevel = 65000m,
            PriceVolume = 12m,
            TriggerParams = new TriggerParams { TriggerByDistance = true, TriggerDistance = 0.5m }
        });
        var (levels, error) = await cerberus.GetLevels();

        Assert.NotNull(created);
        Assert.Equal(string.Empty, error);
        Assert.Equal(65000m, Assert.Single(levels!).PriceLevel);

        // A client with no Authorization header is refused with 401, which comes back as the error
        // text and no levels.
        var anonymous = new CerberusService(server.Client("lcs/"), new RecordingLogger<CerberusStatus>());
        var (none, refused) = await anonymous.GetLevels();
        Assert.Null(none);
        Assert.Equal("Unexpected status code: 401", refused);
    }

    [Fact]
    public async Task Profile_is_read_and_edited_on_the_server()
    {
        var token = await RegisteredToken("profile@example.test");
        var client = server.Client("ps/");
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        var profiles = new ProfileService(client);

        var edited = await profiles.EditUserProfile(new EditUserProfileRequest { Bio = "scalper", ProfilePicture = "" });
        var current = await profiles.GetCurrentUserProfile();

        // On failure, the message shows the service's error text.
        Assert.True(edited.IsT0, edited.IsT1 ? edited.AsT1 : null);
        Assert.Equal("scalper", current.AsT0.Bio);
        Assert.Equal("trader", current.AsT0.Username);
        // Without a token, the profile read returns the error case (T1).
        Assert.True((await new ProfileService(server.Client("ps/")).GetCurrentUserProfile()).IsT1);
    }

    [Fact]
    public async Task Heatmap_densities_are_paged_from_the_server()
    {
        var token = await RegisteredToken("heatmap@example.test");
        var start = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // Three densities are fed. The one at 3200 has volume 50, under MinimalVolume 100, so only
        // 3000 and 3100 can come back.
        var fed = await server.Client("").PostAsJsonAsync("test/heatmap/bfhs", new[]
        {
            new { pair = "ETHUSDT", side = "bid", price = 3000m, volume = 500m, startTime = start.AddMinutes(1) },
            new { pair = "ETHUSDT", side = "ask", price = 3100m, volume = 900m, startTime = start.AddMinutes(2) },
            new { pair = "ETHUSDT", side = "ask", price = 3200m, volume = 50m, startTime = start.AddMinutes(3) }
        });
        fed.EnsureSuccessStatusCode();
        var client = server.Client("bfhs/");
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        var heatmap = new BinanceFuturesHeatmapService(client);
        // A page size of 1 forces a second request, which must start after the first page's
        // cursor.
        var query = new HeatmapSnapshotParams { Pair = "ETHUSDT", StartTime = start, EndTime = start.AddHours(1), MinimalVolume = 100m, PageSize = 1 };

        var first = await heatmap.GetHeatmapSnapshotAsync(query);
        // The cursor is the time and price the first page hands back, not values chosen by the
        // test.
        query.AfterTime = first.AsT0.NextAfterTime;
        query.AfterPrice = first.AsT0.NextAfterPrice;
        var second = await heatmap.GetHeatmapSnapshotAsync(query);

        Assert.Equal(3000m, Assert.Single(first.AsT0.Records).Price);
        Assert.Equal(3100m, Assert.Single(second.AsT0.Records).Price);
    }
    [Fact]
    public async Task Screener_settings_pushed_by_the_configuration_manager_come_back_from_the_server()
    {
        var client = server.Client("cs/");
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await RegisteredToken("settings@example.test"));
        // AppConfiguration fills its areas through the WPF dispatcher: made without its constructor, with the screener area only.
        var configuration = MarketDataHost.Configuration();
        typeof(AppConfiguration).GetField("_screenerGenericConfiguration", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!
            .SetValue(configuration, new ScreenerGenericConfiguration { FontSize = 17 });
        var ecc = MarketDataHost.Ecc();
        // RemoteEncryptionService is made without running its constructor.
        var manager = new AppConfigurationManager(await MarketDataHost.ExchangeInfoAsync(ecc), MarketDataHost.Availability(ecc),
            (RemoteEncryptionService)RuntimeHelpers.GetUninitializedObject(typeof(RemoteEncryptionService)), Inert<IConfigurationServiceProvider>.Create(),
            client, configuration, Inert<ISystemFontsAdder>.Create(), new RecordingLogger<AppConfigurationManager>());

        await manager.PushScreenerConfigurationToServerAsync();

        // The settings are read back from the same server endpoint, so the check covers the round
        // trip, not the manager's own copy.
        var stored = JsonSerializer.Deserialize<ConfigurationDTO>(await client.GetStringAsync("Configuration/Get"))!;
        var restored = new ScreenerGenericConfiguration();
        restored.Load(stored.ScreenerConfiguration!);
        Assert.Equal(17, restored.FontSize);
        // Only the screener area was pushed, so the theme area stays empty on the server.
        Assert.Null(stored.ThemeConfiguration);
    }
}
