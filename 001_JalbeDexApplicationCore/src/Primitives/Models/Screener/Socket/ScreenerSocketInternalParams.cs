/*
 * Groups the screener messages and notifications of one socket payload under two JSON keys. A list
 * whose key is absent stays null, so callers must check before enumerating.
 */
namespace JalbeDex.ApplicationCore.Primitives.Models.Screener.Socket;

using System.Text.Json.Serialization;

public class ScreenerSocketInternalParams
{
    private List<ScreenerSocketMessageInternal> screenerSocketMessages;
    private List<ScreenerSocketNotificationInternal> screenerSocketNotifications;

    [JsonPropertyName("screener_messages")]
    public List<ScreenerSocketMessageInternal> ScreenerSocketMessages
    {
        get => screenerSocketMessages;
        set => screenerSocketMessages = value;
    }

    /// <summary>
    /// The JSON key is singular, "screener_notification", even though the property holds a list.
    /// </summary>
    [JsonPropertyName("screener_notification")]
    public List<ScreenerSocketNotificationInternal> ScreenerSocketNotifications
    {
        get => screenerSocketNotifications;
        set => screenerSocketNotifications = value;
    }
}
