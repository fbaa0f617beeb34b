namespace JalbeDex.DataAccessLayer.Settings.NECS;

/// <summary>Messages TigerXWebsocketApi throws and logs.</summary>
public static class SuppressDefaults
{
    /// <summary>
    /// Fixed text with no placeholders, so it can be thrown or logged as is.
    /// </summary>
    public const string TigerxApikeyNotSet = "TigerX API key is not set";
    public const string TigerxWsReceiveError = "TigerX websocket receive failed";
}
