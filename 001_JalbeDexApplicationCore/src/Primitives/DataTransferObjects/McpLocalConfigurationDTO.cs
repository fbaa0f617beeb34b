using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects
{
    /// <summary>
    /// Settings for the optional local tool server; kept in the local file, not the synced one.
    /// </summary>
    public class McpLocalConfigurationDTO
    {
        #region Properties

        [JsonPropertyName("enable_mcp_local_server")]
        public bool EnableMcpLocalServer { get; set; }

        /// <summary>
        /// Defaults to empty rather than null, so readers can test length without a null check; an
        /// explicit JSON null still yields null.
        /// </summary>
        [JsonPropertyName("mcp_local_bearer_token")]
        public string McpLocalBearerToken { get; set; } = string.Empty;

        /// <summary>
        /// Files saved before the port was stored keep the default port.
        /// </summary>
        [JsonPropertyName("mcp_local_port")]
        public int McpLocalPort { get; set; } = Configurations.McpLocalServerConstants.ListenPort;

        #endregion
    }
}
