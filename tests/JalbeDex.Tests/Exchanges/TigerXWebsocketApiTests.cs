using System.Net.Http.Json;
using System.Text.Json;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.TigerX;
using JalbeDex.ServerStandIn;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace JalbeDex.Tests.Exchanges;

/// <summary>
/// TigerX's private websocket client against the server stand-in on a free loopback port, reached through
/// the TigerX address setting (read once per process, so it is set before TigerX's addresses are first read).
/// </summary>
public sealed class TigerXWebsocketApiTests : IAsyncLifetime
{
    private WebApplication? _server;

    public async Task InitializeAsync()
    {
        _server = StandInServer.Build(["--urls", "http://127.0.0.1:0"], withTestRoutes: true);
        await _server.StartAsync();
        Environment.SetEnvironmentVariable(TigerXApiBaseAddress.Setting, _server.Urls.First() + "/tigerx");
        using var http = new HttpClient { BaseAddress = new Uri(_server.Urls.First()) };
        (await http.PostAsJsonAsync("test/exchanges/tigerx/keys", new { key = "key-1", secret = "secret-1" })).EnsureSuccessStatusCode();
    }

    public async Task DisposeAsync() => await _server!.DisposeAsync();

    [Fact]
    public async Task Login_is_signed_with_the_secret_and_accepted_by_the_server()
    {
        var api = new TigerXWebsocketApi(new Uri("ws://unused"), NullLogger<TigerXWebsocketApi>.Instance);
        api.SetApiKey(new ApiKeyConfigurationModel { Key = "key-1", Secret = "secret-1" }, algo: false);
        var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        api.MessageReceived += message => answer.TrySetResult(message);

        await api.StartAsync();
        var login = JsonDocument.Parse(await answer.Task.WaitAsync(TimeSpan.FromSeconds(10))).RootElement;
        await api.StopAsync();

        Assert.Equal("login", login.GetProperty("code").GetString());
        Assert.Equal(0, login.GetProperty("data").GetInt32());
    }
}
