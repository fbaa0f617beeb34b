namespace JalbeDex.ApplicationCore.Configurations;

/// <summary>
/// Shared constants for the in-app MCP local server.
/// </summary>
public static class McpLocalServerConstants
{
    /// <summary>Port the local server listens on.</summary>
    public const int ListenPort = 17890;
}
