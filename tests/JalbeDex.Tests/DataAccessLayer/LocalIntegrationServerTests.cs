using System.Reflection;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Cerberus;
using JalbeDex.ApplicationCore.Primitives.Enums.LocalIntegrationServer;
using JalbeDex.ApplicationCore.Primitives.Interfaces.LocalIntegrationServer;
using JalbeDex.DataAccessLayer.SystemServices.ApplinkService;
using JalbeDex.Tests.MarketData;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace JalbeDex.Tests.DataAccessLayer;

public class LocalIntegrationServerTests
{
    [Fact]
    public async Task A_request_naming_an_unknown_linking_type_is_answered_as_invalid_json()
    {
        var configuration = MarketDataHost.Configuration();
        // The configuration comes without its areas. The server needs the Cerberus one, so it is
        // set through the private field.
        typeof(AppConfiguration).GetField("_cerberusGenericConfiguration", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(configuration, new CerberusGenericConfiguration());
        await using var server = new LocalIntegrationServer(NullLogger<LocalIntegrationServer>.Instance, configuration, Inert<IIntegrationWorkspaceOpener>.Create());

        // "Link99" is no known linking type. This is reported as invalid JSON, code 1000, not as a
        // separate error.
        var result = server.Dispatch("""{"method":"open_instrument_set","exchange":0,"market_type":0,"symbol":"BTCUSDT","linking_type":"Link99"}""");

        Assert.False(result.Ok);
        Assert.Equal(IntegrationApiErrorCode.InvalidJson, result.ErrorCode);
        Assert.Equal(1000, (int)result.ErrorCode!.Value);
    }
}
