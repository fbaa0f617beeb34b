using System.Text.Json;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.McpLocal;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using Xunit;

namespace JalbeDex.Tests.Mcp;

public class McpLocalConfigurationTests
{
    [Fact]
    public void Port_is_saved_with_the_mcp_settings_and_settings_saved_before_it_load_the_default_port()
    {
        var saved = new McpLocalConfiguration { McpLocalBearerToken = "token", McpLocalPort = 23456 };
        var json = JsonSerializer.Serialize(saved.Save());
        var reloaded = new McpLocalConfiguration();
        reloaded.Load(JsonSerializer.Deserialize<McpLocalConfigurationDTO>(json)!);
        var older = new McpLocalConfiguration();
        older.Load(JsonSerializer.Deserialize<McpLocalConfigurationDTO>("{\"enable_mcp_local_server\":false,\"mcp_local_bearer_token\":\"old\"}")!);

        Assert.Equal(23456, reloaded.McpLocalPort);
        Assert.Equal("token", reloaded.McpLocalBearerToken);
        Assert.Equal(McpLocalServerConstants.ListenPort, older.McpLocalPort);
        Assert.Equal("old", older.McpLocalBearerToken);
    }
}
