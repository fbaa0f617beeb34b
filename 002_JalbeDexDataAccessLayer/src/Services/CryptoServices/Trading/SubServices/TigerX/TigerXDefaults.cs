namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.TigerX;

/// <summary>
/// The literals of TigerX's private websocket as TigerXWebsocketApi uses them: the login action (the same
/// as 001's LoginRequest.Action), the text appended to the timestamp before it is signed (none), the
/// keep-alive sent every ten seconds and the server's answer to it, which is not handed on.
/// </summary>
public static class TigerXDefaults
{
    public const string Login = "login";
    public const string Timestamp = "";
    public const string WsUploadLoginMsgAsync = "ping";
    public const string TigerxBroken = "pong";
}
