using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.TigerX;
using JalbeDex.Tests.MarketData;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace JalbeDex.Tests.Exchanges;

/// <summary>
/// TigerX's trading streams as TigerXSubscriptionManager opens them: its private and private-algo websockets log in to the
/// server stand-in, reached through the TigerX address setting. TigerX's REST calls (placing and reading orders) can't be
/// served: their paths and fields are in the hidden table Constants.vk, which holds no text.
/// </summary>
public sealed class TigerXWebsocketApiTests
{
    /// <summary>Both streams keyed as the trade sub-service keys them; the order, position and asset handlers aren't reached by a login.</summary>
    private static TigerXSubscriptionManager Streams(string secret)
    {
        TigerXWebsocketApi Socket(bool algo)
        {
            var socket = new TigerXWebsocketApi(new Uri("ws://unused"), NullLogger<TigerXWebsocketApi>.Instance);
            socket.SetApiKey(new ApiKeyConfigurationModel { Key = "tigerx-key", Secret = secret }, algo);
            return socket;
        }
        return new TigerXSubscriptionManager(Socket(algo: false), Socket(algo: true), null!, NullLogger<TigerXSubscriptionManager>.Instance,
            Inert<IHandlingNotificationManager>.Create(), MarketDataHost.Ecc(), null!, null!, null!, new TradingInformationContainer(null!, null!, null!, null!, null!));
    }

    [Fact]
    public async Task Both_streams_open_with_a_signed_login_and_a_wrong_secret_is_refused()
    {
        await ExchangeStandIn.Feed("tigerx", "keys", new { key = "tigerx-key", secret = "tigerx-secret" });

        var streams = Streams("tigerx-secret");
        await streams.StartSubscriptionsAsync(ExchangeEnvironment.TigerX);
        await streams.StopSubscriptionsAsync();

        var wrong = Streams("other-secret");
        var refused = await Assert.ThrowsAsync<ExchangeException>(() => wrong.StartSubscriptionsAsync(ExchangeEnvironment.TigerX));
        await wrong.StopSubscriptionsAsync();
        Assert.Equal("401", refused.Error.ErrorCode);
    }
}
