using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.McpLocal;
using JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using ModelContextProtocol.Client;
using Xunit;

namespace JalbeDex.Tests.Mcp;

/// <summary>
/// The MCP local host as the program starts it: turning EnableMcpLocalServer on serves the tools on the configured
/// loopback port, behind the bearer token.
/// </summary>
public class McpLocalServerHostTests
{
    [Fact]
    public async Task Enabled_host_lists_its_tools_to_a_client_with_the_token_and_refuses_calls_without_it()
    {
        var port = FreeLoopbackPort();
        var appConfiguration = AppConfigurationWithMcpSettingsOnly();
        appConfiguration.McpLocalConfiguration.McpLocalPort = port;
        appConfiguration.McpLocalConfiguration.McpLocalBearerToken = "mcp-test-token";
        var root = new ServiceCollection().AddSingleton(appConfiguration).BuildServiceProvider();
        await using var host = new McpLocalServerHost(NullLogger<McpLocalServerHost>.Instance, root, appConfiguration);
        appConfiguration.McpLocalConfiguration.EnableMcpLocalServer = true;
        var endpoint = new Uri($"http://127.0.0.1:{port}/mcp");
        using var http = new HttpClient();
        var withoutToken = await PostUntilListeningAsync(http, endpoint, null);
        var wrongToken = await PostUntilListeningAsync(http, endpoint, "Bearer MCP-TEST-TOKEN");

        await using var client = await McpClient.CreateAsync(new HttpClientTransport(new HttpClientTransportOptions
        {
            Endpoint = endpoint,
            TransportMode = HttpTransportMode.StreamableHttp,
            AdditionalHeaders = new Dictionary<string, string> { ["Authorization"] = "Bearer mcp-test-token" },
        }));
        var tools = (await client.ListToolsAsync()).Select(t => t.Name).ToList();

        Assert.Equal(HttpStatusCode.Unauthorized, withoutToken);
        Assert.Equal(HttpStatusCode.Unauthorized, wrongToken);
        Assert.Contains("get_order_book", tools);
        Assert.Contains("get_open_interest", tools);
        Assert.Contains("get_funding", tools);
        Assert.Equal(tools.Count, tools.Distinct().Count());
    }

    private static int FreeLoopbackPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // The host starts in the background once enabled; the first POST waits until it listens.
    private static async Task<HttpStatusCode> PostUntilListeningAsync(HttpClient http, Uri endpoint, string? authorization)
    {
        for (var attempt = 0; ; attempt++)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, endpoint)
            {
                Content = new StringContent("{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"tools/list\"}", Encoding.UTF8, "application/json"),
            };
            if (authorization is not null)
                request.Headers.TryAddWithoutValidation("Authorization", authorization);
            try
            {
                using var response = await http.SendAsync(request);
                return response.StatusCode;
            }
            catch (HttpRequestException) when (attempt < 100)
            {
                await Task.Delay(50);
            }
        }
    }

    // AppConfiguration's other areas (hotkeys, themes) need WPF, which can't load here; the host reads only McpLocalConfiguration.
    private static AppConfiguration AppConfigurationWithMcpSettingsOnly()
    {
        var appConfiguration = (AppConfiguration)RuntimeHelpers.GetUninitializedObject(typeof(AppConfiguration));
        typeof(AppConfiguration).GetField("_mcpLocalConfiguration", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(appConfiguration, new McpLocalConfiguration());
        return appConfiguration;
    }
}
