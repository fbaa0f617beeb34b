// Stand-in for CryptoExchange.Net (not served here): the proxy a client's requests go through.
namespace CryptoExchange.Net.Objects
{
    public class ApiProxy
    {
        public ApiProxy(string host, int port, string? login = null, string? password = null)
        {
            Host = host;
            Port = port;
            Login = login;
            Password = password;
        }

        public string Host { get; set; }
        public int Port { get; set; }
        public string? Login { get; set; }
        public string? Password { get; set; }
    }
}
