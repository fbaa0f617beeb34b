/*
 * Checks whether a configured proxy can reach a chosen exchange and returns either a bool or an
 * error message. ValidateProxy picks a validator per exchange. Each validator builds a client that
 * routes through the proxy, from _ecc or, for TigerX, from the factory, and hands a cheap probe
 * call to one of two TestProxyConnectivityAsync overloads. Those overloads race the probe against
 * a 10-second delay and turn failures into text. On success they pass the same probe to the lazily
 * resolved connectivity service, which measures outgoing connectivity for the model's
 * ConnectivityEntity. One CancellationTokenSource per validation is shared by the probe, the delay
 * and the measurement.
 */
using Bybit.Net.Clients;
using CryptoExchange.Net.Objects;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;
using JalbeDex.ApplicationCore.Primitives.Models.Connectivity;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX;
using JalbeDex.DataAccessLayer.Factories;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.TigerX;
using System.Net;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common
{
    public class ExchangeProxyService
    {
        private readonly ECC _ecc;
        private readonly ExchangeClientFactory _exchangeClientFactory;
        /// <summary>
        /// Wrapped in Lazy so the connectivity service is resolved only when Value is read, which
        /// happens only after a probe succeeds.
        /// </summary>
        private readonly Lazy<ExchangeConnectivityService> _exchangeConnectivityService;

        public ExchangeProxyService(ExchangeClientFactory exchangeClientFactory, 
                                    ECC ecc,
                                    Lazy<ExchangeConnectivityService> exchangeConnectivityService)
        {
            _exchangeClientFactory = exchangeClientFactory;
            _ecc = ecc;
            _exchangeConnectivityService = exchangeConnectivityService;
        }

        /// <summary>
        /// The result holds true or false when a probe completed, or a message for an unsupported
        /// type, a timeout, an exchange error or an exception. exchangeEnvironment only matters for
        /// Bybit.
        /// </summary>
        public async Task<OneOf.OneOf<bool, string>> ValidateProxy(CommonExchangeType exchangeType, ProxyConfigurationModel proxyConfigurationModel, ExchangeEnvironment exchangeEnvironment = null)
        {
            try
            {
                // A new source is made for each call, and its token reaches the probe, the timeout
                // delay and the connectivity measurement.
                var cts = new CancellationTokenSource();

                // Bybit maps to two validators: the TigerX endpoint when the environment
                // equals ExchangeEnvironment.TigerX, otherwise Bybit. The guarded arm must stay
                // first or it is never matched. A null environment falls through to Bybit.
                Task<OneOf.OneOf<bool, string>> task = exchangeType switch
                {
                    CommonExchangeType.Bybit when ExchangeEnvironment.TigerX.Equals(exchangeEnvironment) => ValidateTigerXProxy(proxyConfigurationModel, cts),
                    CommonExchangeType.Bybit => ValidateByBitProxy(proxyConfigurationModel, cts),
                    CommonExchangeType.Binance => ValidateBinanceProxy(proxyConfigurationModel, cts),
                    CommonExchangeType.OKX => ValidateOkxProxy(proxyConfigurationModel, cts),
                    CommonExchangeType.Kucoin => ValidateKuCoinProxy(proxyConfigurationModel, cts),
                    CommonExchangeType.Gate => ValidateGateProxy(proxyConfigurationModel, cts),
                    CommonExchangeType.Bitget => ValidateBitGetProxy(proxyConfigurationModel, cts),
                    _ => null
                };

                // The discard arm yields null, so any exchange type without a validator returns
                // this message instead of awaiting a null task.
                if (task == null)
                    return $"CommonExchangeType '{exchangeType}' not included or not exists.";

                // The await stays inside the try, so an exception from a validator, such as a
                // failure while building its client, comes back as its message.
                return await task;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private async Task<OneOf.OneOf<bool, string>> ValidateGateProxy(ProxyConfigurationModel model, CancellationTokenSource cancellationTokenSource)
        {
            // Each validator probes a light public endpoint, mostly server time. Binance uses ping
            // instead. The lambda is passed uncalled so the tester can start it and later hand it
            // to the measurement.
            var gate = _ecc.Gate(model).Rest;
            return await TestProxyConnectivityAsync(() => gate.SpotApi.ExchangeData.GetServerTimeAsync(cancellationTokenSource.Token), model.ConnectivityEntity, cancellationTokenSource);
        }

        private async Task<OneOf.OneOf<bool, string>> ValidateBinanceProxy(ProxyConfigurationModel model, CancellationTokenSource cancellationTokenSource)
        {
            var biance = _ecc.Binance(model).Rest;
            return await TestProxyConnectivityAsync(() => biance.SpotApi.ExchangeData.PingAsync(cancellationTokenSource.Token), model.ConnectivityEntity, cancellationTokenSource);
        }

        private async Task<OneOf.OneOf<bool, string>> ValidateByBitProxy(ProxyConfigurationModel model, CancellationTokenSource cancellationTokenSource)
        {
            var bybit = _ecc.Bybit(model).Rest;
            return await TestProxyConnectivityAsync(() => bybit.V5Api.ExchangeData.GetServerTimeAsync(cancellationTokenSource.Token), model.ConnectivityEntity, cancellationTokenSource);
        }

        private async Task<OneOf.OneOf<bool, string>> ValidateOkxProxy(ProxyConfigurationModel model, CancellationTokenSource cancellationTokenSource)
        {
            var okx = _ecc.OKX(model).Rest;
            return await TestProxyConnectivityAsync(() => okx.UnifiedApi.ExchangeData.GetServerTimeAsync(cancellationTokenSource.Token), model.ConnectivityEntity, cancellationTokenSource);
        }

        private async Task<OneOf.OneOf<bool, string>> ValidateKuCoinProxy(ProxyConfigurationModel model, CancellationTokenSource cancellationTokenSource)
        {
            var kucoin = _ecc.Kucoin(model).Rest;
            return await TestProxyConnectivityAsync(() => kucoin.SpotApi.ExchangeData.GetServerTimeAsync(cancellationTokenSource.Token), model.ConnectivityEntity, cancellationTokenSource);
        }

        private async Task<OneOf.OneOf<bool, string>> ValidateBitGetProxy(ProxyConfigurationModel model, CancellationTokenSource cancellationTokenSource)
        {
            var bitGet = _ecc.Bitget(model).Rest;
            return await TestProxyConnectivityAsync(() => bitGet.SpotApiV2.ExchangeData.GetServerTimeAsync(cancellationTokenSource.Token), model.ConnectivityEntity, cancellationTokenSource);
        }

        private async Task<OneOf.OneOf<bool, string>> ValidateTigerXProxy(ProxyConfigurationModel proxyConfigurationModel, CancellationTokenSource cancellationTokenSource)
        {
            var proxy = proxyConfigurationModel.ApiProxy;

            // The proxy address is built as host:port with no scheme, local addresses are not
            // bypassed, and Login and Password become the credentials. The client is disposed when
            // this method returns.
            using var tigerXApi = _exchangeClientFactory.CreateTigerXApi(new WebProxy($"{proxy.Host}:{proxy.Port}", false, null, new NetworkCredential(proxy.Login, proxy.Password)));

            // CheckAvailability returns a TigerXResult, which selects the second overload with its
            // own success rule.
            return await TestProxyConnectivityAsync(() => tigerXApi.CheckAvailability(), proxyConfigurationModel.ConnectivityEntity, cancellationTokenSource);
        }

        private async Task<OneOf.OneOf<bool, string>> TestProxyConnectivityAsync<T>(Func<Task<WebCallResult<T>>> connectivityFunc
                                                                                   , ConnectivityEntity connectivityEntity
                                                                                   , CancellationTokenSource cancellationTokenSource)
        {
            try
            {
                var timeout = TimeSpan.FromSeconds(10);
                // Calling the factory starts the request. A synchronous throw from it lands in the
                // catch below.
                var resultTask = connectivityFunc();

                // WhenAny returns whichever task finishes first. If the 10-second delay wins, the
                // timeout message is returned while the probe keeps running. A cancelled delay
                // also finishes first and gives the same message.
                if (await Task.WhenAny(resultTask, Task.Delay(timeout, cancellationTokenSource.Token)) != resultTask)
                {
                    return "Time limit reached, proxy not responding";
                }

                // Success with no error counts as reachable. Success false with a message returns
                // the message's first non-empty line, so "Auth failed\r\nDetails" becomes "Auth
                // failed".
                if (resultTask.Result is { Success: true, Error: null })
                {
                    // The probe itself is passed, so the service can call it again to measure
                    // timing over the same route.
                    _exchangeConnectivityService.Value.MeasureOutgoingConnectivity(connectivityEntity, connectivityFunc, cancellationTokenSource.Token);
                }
                else if(resultTask.Result is {  Success : false , Error.Message : not null })
                {
                    return resultTask.Result.Error.Message.Split(["\r", "\n"], StringSplitOptions.RemoveEmptyEntries)[0];
                }

                // This returns true after a measured success. It returns false when Success is
                // false but Error or its message is null.
                return resultTask.Result.Success;

            }
            catch (OperationCanceledException)
            {
                // Cancellation gives a plain false rather than a message, unlike the general catch
                // below.
                return false;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private async Task<OneOf.OneOf<bool, string>> TestProxyConnectivityAsync<T>(Func<Task<TigerXResult<T>>> connectivityFunc
                                                                                   , ConnectivityEntity connectivityEntity
                                                                                   , CancellationTokenSource cancellationTokenSource)
        {
            try
            {
                var timeout = TimeSpan.FromSeconds(10);
                var resultTask = connectivityFunc();

                if (await Task.WhenAny(resultTask, Task.Delay(timeout, cancellationTokenSource.Token)) != resultTask)
                {
                    return "Time limit reached, proxy not responding";
                }

                // For TigerX only a 404 Code counts as reachable through the proxy. Any other
                // code, 200 included, returns the result's Message as the failure text.
                if (resultTask.Result.Code == 404)
                {
                    _exchangeConnectivityService.Value.MeasureOutgoingConnectivity(connectivityEntity, connectivityFunc, cancellationTokenSource.Token);
                }
                else
                {
                    return resultTask.Result.Message;
                }

                // This is reached only from the 404 branch, after the measurement has been
                // started.
                return true;

            }
            catch (OperationCanceledException)
            {
                // Cancellation gives false, as in the overload for the library results.
                return false;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

    }
}
