/*
 * Keeps the settings for a local MCP server: an enable flag, a bearer token and a port. Each
 * property is written through `SetProperty`. Changes to the flag or the token also raise
 * `ChangedMcpLocalServerState`. After `InitConfigurationAreaChanged`, every property change is
 * re-raised as `ConfigurationAreaChanged`. `Load`, `Reset` and the legacy import detach that
 * handler while they write and reattach it at the end. Whenever the server is enabled through
 * these paths, a blank token is replaced by 32 random bytes encoded as base64.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using System.Security.Cryptography;

namespace JalbeDex.ApplicationCore.Configurations.McpLocal;

public class McpLocalConfiguration : NotifyPropertyChangedBase, IMcpLocalConfigurationSavable
{
    public SavableConfigurationType ConfigurationAreaType { get; } = SavableConfigurationType.McpLocal;

    public event EventHandler<SavableConfigurationType>? ConfigurationAreaChanged;

    public void InitConfigurationAreaChanged()
    {
        // Removing the handler before adding it keeps repeated calls from subscribing it twice.
        PropertyChanged -= OnPropertyChanged;
        PropertyChanged += OnPropertyChanged;
    }

    private void OnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        ConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);
    }

    private bool enableMcpLocalServer;

    private string mcpLocalBearerToken = string.Empty;

    private int mcpLocalPort = McpLocalServerConstants.ListenPort;

    public bool EnableMcpLocalServer
    {
        get => enableMcpLocalServer;
        set
        {
            SetProperty(ref enableMcpLocalServer, value, () =>
            {
                // The token is filled before listeners of `ChangedMcpLocalServerState` run, so
                // they never see the server enabled with a blank token.
                if (value)
                {
                    EnsureMcpBearerToken();
                }

                OnChangedMcpLocalServerState();
            }, nameof(EnableMcpLocalServer));
        }
    }

    public string McpLocalBearerToken
    {
        get => mcpLocalBearerToken;
        // Null is stored as an empty string, so the field is never null.
        set => SetProperty(ref mcpLocalBearerToken, value ?? string.Empty, OnChangedMcpLocalServerState, nameof(McpLocalBearerToken));
    }

    /// <summary>Loopback port the local server listens on; read when the server starts.</summary>
    public int McpLocalPort
    {
        get => mcpLocalPort;
        // Unlike the other two properties, a port change does not raise
        // `ChangedMcpLocalServerState`.
        set => SetProperty(ref mcpLocalPort, value, nameof(McpLocalPort));
    }

    public event Action? ChangedMcpLocalServerState;

    private void OnChangedMcpLocalServerState()
    {
        ChangedMcpLocalServerState?.Invoke();
    }

    public bool TryImportLegacyFromCerberusDto(CerberusGenericConfigurationDTO cerb)
    {
        if (cerb?.CerberusOptions == null)
        {
            return false;
        }

        Dictionary<OptionType, OptionDTO> map =
            ConfigurationOptionsMapper.OptionsToDictionary(cerb.CerberusOptions);
        bool en = ConfigurationOptionsMapper.GetTypedValue(false, OptionType.CerberusEnableMcpLocalServer, map);
        string token =
            ConfigurationOptionsMapper.GetTypedValue(string.Empty, OptionType.CerberusMcpLocalBearerToken, map);

        // With the flag false and a blank token there is nothing to import, so nothing changes.
        // With the flag false and a token such as "abc", the token is imported and the server
        // stays disabled.
        if (!en && string.IsNullOrWhiteSpace(token))
        {
            return false;
        }

        PropertyChanged -= OnPropertyChanged;
        // Fields are written directly, bypassing `SetProperty`, so no notifications fire until
        // both values are settled.
        enableMcpLocalServer = en;
        mcpLocalBearerToken = token ?? string.Empty;
        if (enableMcpLocalServer && string.IsNullOrWhiteSpace(mcpLocalBearerToken))
        {
            byte[] buffer = new byte[32];
            RandomNumberGenerator.Fill(buffer);
            mcpLocalBearerToken = Convert.ToBase64String(buffer);
        }

        PropertyChanged += OnPropertyChanged;
        // Notifications are sent only after the handler is reattached, so area listeners hear
        // about the import once per property.
        OnPropertyChanged(nameof(EnableMcpLocalServer));
        OnPropertyChanged(nameof(McpLocalBearerToken));
        ChangedMcpLocalServerState?.Invoke();
        return true;
    }

    public void Load(McpLocalConfigurationDTO dto)
    {
        PropertyChanged -= OnPropertyChanged;
        // The token and port are set before the flag. The enable setter then checks the loaded
        // token instead of the previous one. For a null DTO, nothing changes, but the handler is
        // still attached afterwards.
        if (dto != null)
        {
            McpLocalBearerToken = dto.McpLocalBearerToken ?? string.Empty;
            McpLocalPort = dto.McpLocalPort;
            EnableMcpLocalServer = dto.EnableMcpLocalServer;

            // This covers a DTO that stores the server as enabled with a blank token; a fresh
            // token is generated.
            EnsureMcpBearerToken();
        }

        PropertyChanged += OnPropertyChanged;
    }

    public McpLocalConfigurationDTO Save()
    {
        return new McpLocalConfigurationDTO
        {
            EnableMcpLocalServer = EnableMcpLocalServer,
            McpLocalBearerToken = McpLocalBearerToken,
            McpLocalPort = McpLocalPort
        };
    }

    public void Reset()
    {
        PropertyChanged -= OnPropertyChanged;
        // A new instance supplies the defaults: disabled, empty token and
        // `McpLocalServerConstants.ListenPort`.
        McpLocalConfiguration def = new();
        EnableMcpLocalServer = def.EnableMcpLocalServer;
        McpLocalBearerToken = def.McpLocalBearerToken;
        McpLocalPort = def.McpLocalPort;
        PropertyChanged += OnPropertyChanged;
    }

    /// <summary>Ensures a non-empty bearer token when MCP is enabled.</summary>
    public void EnsureMcpBearerToken()
    {
        if (!EnableMcpLocalServer || !string.IsNullOrWhiteSpace(mcpLocalBearerToken))
        {
            return;
        }

        byte[] buffer = new byte[32];
        RandomNumberGenerator.Fill(buffer);
        // 32 bytes encode to a 44-character base64 string. The setter sends the usual
        // notifications.
        McpLocalBearerToken = Convert.ToBase64String(buffer);
    }

    public void RegenerateMcpBearerToken()
    {
        byte[] buffer = new byte[32];
        RandomNumberGenerator.Fill(buffer);
        // Replaces the token even when the server is disabled or already has one.
        McpLocalBearerToken = Convert.ToBase64String(buffer);
    }
}
