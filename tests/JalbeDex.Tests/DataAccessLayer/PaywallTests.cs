using Xunit;
using System.IdentityModel.Tokens.Jwt;
using System.Runtime.CompilerServices;
using System.Security.Claims;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Entities;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.DataAccessLayer.HttpUtilities;
using JalbeDex.DataAccessLayer.Services.ConfigurationServices;
using Microsoft.Extensions.Logging;

namespace JalbeDex.Tests.DataAccessLayer;

public class PaywallTests
{
    [Fact]
    public async Task TokenWithoutLicenceKeepsAccessLocked()
    {
        var user = new User();
        var logger = new RecordingLogger<IPaywall>();
        var paywall = new Paywall(user, logger,
            (AppConfiguration)RuntimeHelpers.GetUninitializedObject(typeof(AppConfiguration)),
            new GeoLocationService(new HttpClient(), new RecordingLogger<GeoLocationService>()));
        await paywall.Initialize();

        var token = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(claims: [new Claim("sub", "user-1")]));
        user.AuthorizationTokenUpdated?.Invoke(token);

        for (var i = 0; i < 100 && logger.Entries.Count == 0; i++)
            await Task.Delay(50);

        Assert.Contains(logger.Entries, e => e.Level == LogLevel.Critical);
        Assert.False(paywall.HasAccess);
    }
}
