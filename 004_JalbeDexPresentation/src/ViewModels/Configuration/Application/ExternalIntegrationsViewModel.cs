/*
 * Exposes the Cerberus and local MCP settings from AppConfiguration, along with two derived
 * display values: the MCP server URL built from the port, and a masked bearer token. It listens to
 * the MCP configuration's PropertyChanged and re-raises notices for these derived properties, so
 * bindings refresh when the token or port changes. Three commands copy the URL, copy the token, or
 * regenerate the token, and each reports its outcome through the notification manager. Both token
 * commands do nothing while the local server is disabled.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Cerberus;
using JalbeDex.ApplicationCore.Configurations.McpLocal;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.Presentation.Commands;
using JalbeDex.Presentation.ViewModels.Configuration.Base;

namespace JalbeDex.Presentation.ViewModels.Configuration.Application;

public class ExternalIntegrationsViewModel : BaseConfigurationAreaViewModel
{
    private readonly IHandlingNotificationManager _handlingNotificationManager;

    public CerberusGenericConfiguration GenericConfiguration => AppConfiguration.CerberusGenericConfiguration;

    public McpLocalConfiguration McpLocalConfiguration => AppConfiguration.McpLocalConfiguration;

    /// <summary>Базовый URL MCP: <c>http://127.0.0.1:{McpLocalPort}/mcp</c> (доступ по Bearer-токену).</summary>
    public string McpLocalServerBaseUrl => $"http://127.0.0.1:{McpLocalConfiguration.McpLocalPort}/mcp";

    /// <summary>Токен для клиентов: первые 6 символов, затем <c>****</c> и последние 4 символа (длинные значения).</summary>
    public string McpBearerTokenMaskedDisplay
    {
        get
        {
            var token = McpLocalConfiguration.McpLocalBearerToken;
            if (string.IsNullOrEmpty(token)) return string.Empty;
            // Tokens of six characters or fewer are shown in full followed by the mask, so "abc"
            // becomes "abc****".
            if (token.Length <= 6) return token + "****";

            var head = token[..6];
            // The tail length is min(4, length − 6), so it never overlaps the head. For example,
            // "abcdefgh" gives "abcdef****gh", and a 20-character token shows its last 4
            // characters.
            var tail = token[^Math.Min(4, token.Length - 6)..];
            return head + "****" + tail;
        }
    }

    public ICommand CopyMcpLocalServerUrlCommand { get; }

    public ICommand CopyMcpBearerTokenCommand { get; }

    public ICommand RegenerateMcpBearerTokenCommand { get; }

    public ExternalIntegrationsViewModel(AppConfiguration appConfiguration, IHandlingNotificationManager notificationManager)
        : base(appConfiguration, notificationManager)
    {
        _handlingNotificationManager = notificationManager;
        CopyMcpLocalServerUrlCommand = new RelayCommand(_ => CopyMcpLocalServerUrl());
        CopyMcpBearerTokenCommand = new RelayCommand(_ => CopyMcpBearerToken());
        RegenerateMcpBearerTokenCommand = new RelayCommand(_ => RegenerateMcpBearerToken());
        // Both derived properties are computed on read and raise no notices of their own, so this
        // subscription is what keeps their bindings current.
        McpLocalConfiguration.PropertyChanged += OnMcpLocalPropertyChanged;
    }

    private void OnMcpLocalPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(McpLocalConfiguration.McpLocalBearerToken))
        {
            OnPropertyChanged(nameof(McpBearerTokenMaskedDisplay));
        }
        else if (e.PropertyName == nameof(McpLocalConfiguration.McpLocalPort))
        {
            OnPropertyChanged(nameof(McpLocalServerBaseUrl));
        }
    }

    private void CopyMcpLocalServerUrl()
    {
        try
        {
            // Any failure here, such as the clipboard being held by another process, is caught and
            // shown as an error notification instead of being propagated.
            Clipboard.SetText(McpLocalServerBaseUrl);
            _handlingNotificationManager.ShowNotification(
                L.CopyMcpLocalServerUrl,
                McpLocalServerBaseUrl,
                NotificationType.Success);
        }
        catch
        {
            _handlingNotificationManager.ShowNotification(
                "MCP",
                "Unable to copy to clipboard.",
                NotificationType.Error);
        }
    }

    private void CopyMcpBearerToken()
    {
        // When the local server is disabled, the command returns silently with no notification.
        if (!McpLocalConfiguration.EnableMcpLocalServer) return;

        var token = McpLocalConfiguration.McpLocalBearerToken;
        // A token that is only whitespace is treated as having nothing to copy.
        if (string.IsNullOrWhiteSpace(token))
        {
            _handlingNotificationManager.ShowNotification(L.McpCopyBearerToken, L.McpBearerTokenNothingToCopy, NotificationType.Error);
            return;
        }

        try
        {
            Clipboard.SetText(token);
            _handlingNotificationManager.ShowNotification(L.McpCopyBearerToken, L.McpBearerTokenCopySuccess, NotificationType.Success);
        }
        catch
        {
            _handlingNotificationManager.ShowNotification(L.McpCopyBearerToken, "Unable to copy to clipboard.", NotificationType.Error);
        }
    }

    private void RegenerateMcpBearerToken()
    {
        if (!McpLocalConfiguration.EnableMcpLocalServer) return;

        // The success notification is shown as soon as this call returns. The masked display
        // updates through OnMcpLocalPropertyChanged when the configuration raises PropertyChanged
        // for the token.
        McpLocalConfiguration.RegenerateMcpBearerToken();
        _handlingNotificationManager.ShowNotification(L.McpRegenerateBearerToken, L.McpBearerTokenRegenerateSuccess, NotificationType.Success);
    }
}
