namespace JalbeDex.DataAccessLayer.Services.ServerQueryServices;

/// <summary>
/// The one setting every address of the product's own server comes from: the environment variable
/// JALBEDEX_SERVER_URL, or this machine's loopback when it is not set.
/// </summary>
public static class ProductServerSetting
{
    public const string VariableName = "JALBEDEX_SERVER_URL";
    public const string DefaultAddress = "http://127.0.0.1:5080/";

    public static Uri RestAddress
    {
        get
        {
            var value = Environment.GetEnvironmentVariable(VariableName);
            var uri = new Uri(string.IsNullOrWhiteSpace(value) ? DefaultAddress : value);
            return uri.AbsoluteUri.EndsWith('/') ? uri : new Uri(uri.AbsoluteUri + "/");
        }
    }

    /// <summary>
    /// The same host for streaming: ws for http, wss for https.
    /// </summary>
    public static Uri SocketAddress
    {
        get
        {
            var builder = new UriBuilder(RestAddress) { Scheme = RestAddress.Scheme == Uri.UriSchemeHttps ? "wss" : "ws" };
            return builder.Uri;
        }
    }
}
