// Stand-in for CryptoExchange.Net (not served here): API credentials. The stand-in exchange does not check keys; the clients keep
// the credentials they are given so a caller can see which account a client acts for.
namespace CryptoExchange.Net.Authentication
{
    public class ApiCredentials
    {
        public ApiCredentials()
        {
        }

        public ApiCredentials(string key)
        {
            Key = key;
        }

        public ApiCredentials(string key, string secret)
        {
            Key = key;
            Secret = secret;
        }

        public ApiCredentials(string key, string secret, string? pass)
        {
            Key = key;
            Secret = secret;
            Pass = pass;
        }

        public string? Key { get; set; }
        public string? Secret { get; set; }
        public string? Pass { get; set; }

        public virtual ApiCredentials Copy() => (ApiCredentials)MemberwiseClone();
    }

    /// <summary>A key and secret used to sign requests with HMAC.</summary>
    public class HMACCredential
    {
        public HMACCredential(string key, string secret)
        {
            Key = key;
            Secret = secret;
        }

        public string Key { get; }
        public string Secret { get; }
    }
}
