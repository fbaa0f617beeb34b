using System.Reflection;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Credentials;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.Tests.MarketData;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace JalbeDex.Tests.Trading;

/// <summary>002's ConnectionsConfigurationService switching the API key of an exchange.</summary>
public class ConnectionsConfigurationTests
{
    [Fact]
    public async Task A_second_key_that_cannot_be_activated_leaves_the_first_one_active()
    {
        var first = new ApiKeyConfigurationModel { ExchangeType = CommonExchangeType.Bybit, IsActive = true };
        // The switch in the list has turned the second key on before the service is asked.
        var second = new ApiKeyConfigurationModel { ExchangeType = CommonExchangeType.Bybit, IsActive = true };
        // The configuration is made without its WPF-bound constructor and given only the two keys; the exchange is down.
        var configuration = MarketDataHost.Configuration();
        typeof(AppConfiguration).GetField("_credentialsConfiguration", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(configuration, new CredentialsConfiguration { ApiKeys = new([first, second]) });
        var availability = MarketDataHost.Availability(MarketDataHost.Ecc());
        availability.ExchangeAvailabilityModels.First(x => x.ExchangeType == CommonExchangeType.Bybit).IsAvailable = false;
        var service = new ConnectionsConfigurationService(null!, availability, configuration, null!, null!,
            Inert<IHandlingNotificationManager>.Create(), NullLogger<ConnectionsConfigurationService>.Instance);

        Assert.False(await service.ActivateApiKey(second));

        Assert.True(first.IsActive);
        Assert.False(second.IsActive);
    }
}
