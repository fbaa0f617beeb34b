using CryptoExchange.Net.Objects;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Proxy;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common
{
    /// <summary>
    /// Hands out the account's configured proxies in turn, one per exchange client built.
    /// </summary>
    public class AccountProxyUtility : IAccountProxyUtility
    {
        private readonly AppConfiguration _appConfiguration;
        private int _next;

        public AccountProxyUtility(AppConfiguration appConfiguration)
        {
            _appConfiguration = appConfiguration;
        }

        /// <summary>
        /// Proxies without a host (no ApiProxy) are skipped; with none left the result is null.
        /// </summary>
        public ApiProxy? NextProxy
        {
            get
            {
                var proxies = _appConfiguration.CredentialsConfiguration.Proxies
                    .Select(x => x.ApiProxy)
                    .Where(x => x is not null)
                    .ToList();

                if (proxies.Count == 0)
                    return null;

                var index = (int)((uint)(Interlocked.Increment(ref _next) - 1) % (uint)proxies.Count);
                return proxies[index];
            }
        }
    }
}
