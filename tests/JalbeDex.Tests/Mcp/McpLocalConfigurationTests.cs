using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.McpLocal;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.DataAccessLayer.Managers;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.Tests.DataAccessLayer;
using JalbeDex.Tests.MarketData;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace JalbeDex.Tests.Mcp;

public class McpLocalConfigurationTests
{
    [Fact]
    public void Port_is_saved_with_the_mcp_settings_and_settings_saved_before_it_load_the_default_port()
    {
        // The port is saved and then loaded back through JSON.
        var saved = new McpLocalConfiguration { McpLocalBearerToken = "token", McpLocalPort = 23456 };
        var json = JsonSerializer.Serialize(saved.Save());
        var reloaded = new McpLocalConfiguration();
        reloaded.Load(JsonSerializer.Deserialize<McpLocalConfigurationDTO>(json)!);
        var older = new McpLocalConfiguration();
        // This JSON has no port key, so the configuration must fall back to ListenPort while
        // keeping the saved token.
        older.Load(JsonSerializer.Deserialize<McpLocalConfigurationDTO>("{\"enable_mcp_local_server\":false,\"mcp_local_bearer_token\":\"old\"}")!);

        Assert.Equal(23456, reloaded.McpLocalPort);
        Assert.Equal("token", reloaded.McpLocalBearerToken);
        Assert.Equal(McpLocalServerConstants.ListenPort, older.McpLocalPort);
        Assert.Equal("old", older.McpLocalBearerToken);
    }

    [Fact]
    public async Task Mcp_settings_the_configuration_manager_saves_on_close_are_loaded_at_the_next_start()
    {
        // One store is shared by the closing and the restarted managers, so the second reads what
        // the first wrote.
        var store = new StoredConfiguration();
        var closing = McpLocalServerHostTests.AppConfigurationWithMcpSettingsOnly();
        closing.McpLocalConfiguration.McpLocalBearerToken = "token";
        closing.McpLocalConfiguration.McpLocalPort = 23456;
        closing.McpLocalConfiguration.EnableMcpLocalServer = true;
        // The area SaveAsyncOnClosing forces, alone: the others need WPF's types to be made.
        await Run(Manager(closing, store), "SaveConfigurationAreasAsync", new List<SavableConfigurationType> { SavableConfigurationType.McpLocal });

        var restarted = McpLocalServerHostTests.AppConfigurationWithMcpSettingsOnly();
        // Only the local configuration is passed on; Load's other two outputs are discarded.
        await Run(Manager(restarted, store), "OnLoadLocalConfiguration", store.Load(out _, out _).LocalConfiguration);

        Assert.True(restarted.McpLocalConfiguration.EnableMcpLocalServer);
        Assert.Equal(23456, restarted.McpLocalConfiguration.McpLocalPort);
        Assert.Equal("token", restarted.McpLocalConfiguration.McpLocalBearerToken);
    }

    /// <summary>
    /// Only the configuration and the store vary per test. The other services are made without
    /// their constructors.
    /// </summary>
    private static AppConfigurationManager Manager(AppConfiguration configuration, StoredConfiguration store) => new(
        (ExchangeInfoService)RuntimeHelpers.GetUninitializedObject(typeof(ExchangeInfoService)),
        (ExchangeAvailabilityService)RuntimeHelpers.GetUninitializedObject(typeof(ExchangeAvailabilityService)),
        (RemoteEncryptionService)RuntimeHelpers.GetUninitializedObject(typeof(RemoteEncryptionService)),
        store, new HttpClient(), configuration, Inert<ISystemFontsAdder>.Create(), NullLogger<AppConfigurationManager>.Instance);

    /// <summary>
    /// The private method is found by name and called with one argument. A renamed method only
    /// fails at run time, through the null-forgiving operator.
    /// </summary>
    private static Task Run(AppConfigurationManager manager, string method, object argument) =>
        (Task)typeof(AppConfigurationManager).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(manager, [argument])!;
}
