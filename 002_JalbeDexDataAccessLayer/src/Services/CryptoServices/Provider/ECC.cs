/*
 * Routes configuration and client requests for many crypto exchanges to one container per
 * exchange, each built in the constructor from the shared logger factory. Settings travel through
 * SetSettings. It checks the requested environment against
 * ExchangeEnvironment.SupportedEnvironments, hands the API key and/or proxy to the matching
 * container's SetNewSettings, then logs what changed. Each exchange has four accessors. The proxy
 * and API-key overloads first write their model into a dedicated check key through SetSettings and
 * then read that key back, while the key and variant overloads only read. SetGlobalProxy pushes
 * one proxy to a set of variants at once and then raises GlobalProxyChanged.
 */
using Aster.Net.Clients;
using BingX.Net.Clients;
using BitMart.Net.Clients;
using Bitget.Net.Clients;
using BloFin.Net.Clients;
using Kucoin.Net.Clients;
using Microsoft.Extensions.Logging;
using Mexc.Net.Clients;
using OKX.Net.Clients;
using ApiKeyConfigurationModel =
    JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey.ApiKeyConfigurationModel;
using Binance.Net.Clients;
using Bybit.Net.Clients;
using CommonExchangeType = JalbeDex.ApplicationCore.Primitives.Enums.Trade.CommonExchangeType;
using Coinbase.Net.Clients;
using CryptoCom.Net.Clients;
using GateIo.Net.Clients;
using HTX.Net.Clients;
using HyperLiquid.Net.Clients;
using Kraken.Net.Clients;
using JalbeDex.ApplicationCore.Primitives;
using JalbeDex.ApplicationCore.Primitives.Enums;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using Upbit.Net.Clients;

using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.Params;

using static JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.ExchangeClientContainerManager;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

/// <summary>
/// Единая точка доступа к криптобиржам.
/// Для неизменных параметров используйте методы с указанием <see cref="ExchangeClientVariant"/>,
/// для кастомных — передавайте <see cref="ApiKeyConfigurationModel"/> или <see cref="ProxyConfigurationModel"/>.
/// </summary>
public class ECC
{
    /// <summary>
    /// Множество всех вариантов клиентов.
    /// </summary>
    public static IReadOnlySet<ExchangeClientVariant> ClientVariants { get; } =
        Enum.GetValues<ExchangeClientVariant>().ToHashSet();

    /// <summary>
    /// Receives only the configuration-update messages written at the end of SetSettings; the
    /// exchange containers are given the logger factory instead.
    /// </summary>
    private readonly ILogger<ECC> _logger;
    /// <summary>
    /// One container per exchange, assigned once in the constructor and never replaced. The
    /// SetSettings switch writes into it and that exchange's accessor overloads read from it, so
    /// every caller of this instance shares the same containers.
    /// </summary>
    private readonly BinanceECC _binance;
    private readonly BybitECC _bybit;
    private readonly OKXECC _okx;
    private readonly KucoinECC _kucoin;
    private readonly GateECC _gate;
    private readonly BitgetECC _bitget;
    private readonly MexcECC _mexc;
    private readonly HTXECC _htx;
    private readonly HyperLiquidECC _hyperLiquid;
    private readonly UpbitECC _upbit;
    private readonly BingXECC _bingX;
    private readonly AsterECC _aster;
    private readonly BitmartECC _bitmart;
    private readonly BlofinECC _blofin;
    private readonly KrakenECC _kraken;
    private readonly CryptoComECC _cryptoCom;
    private readonly CoinbaseECC _coinbase;
    /// <summary>
    /// Raised only from SetGlobalProxy, after SetSettings has returned, carrying the exchange type
    /// and the proxy that was sent.
    /// </summary>
    public event Action<GlobalProxyChangedParams>? GlobalProxyChanged;

    /// <summary>
    /// The null-conditional call makes raising the event a no-op when nothing is subscribed.
    /// </summary>
    private void OnGlobalProxyChanged(GlobalProxyChangedParams e)
    {
        GlobalProxyChanged?.Invoke(e);
    }

    /// <summary>
    /// Builds all seventeen containers eagerly, so each exists before any settings arrive, and each
    /// receives the same loggerFactory.
    /// </summary>
    public ECC(
        ILogger<ECC> logger,
        ILoggerFactory loggerFactory
    )
    {
        _logger = logger;
        // No container is passed to another, so the order of these assignments carries no
        // dependency.
        _binance = new BinanceECC(loggerFactory);
        _bybit = new BybitECC(loggerFactory);
        _okx = new OKXECC(loggerFactory);
        _kucoin = new KucoinECC(loggerFactory);
        _gate = new GateECC(loggerFactory);
        _bitget = new BitgetECC(loggerFactory);
        _mexc = new MexcECC(loggerFactory);
        _htx = new HTXECC(loggerFactory);
        _hyperLiquid = new HyperLiquidECC(loggerFactory);
        _upbit = new UpbitECC(loggerFactory);
        _bingX = new BingXECC(loggerFactory);
        _aster = new AsterECC(loggerFactory);
        _bitmart = new BitmartECC(loggerFactory);
        _blofin = new BlofinECC(loggerFactory);
        _kraken = new KrakenECC(loggerFactory);
        _cryptoCom = new CryptoComECC(loggerFactory);
        _coinbase = new CoinbaseECC(loggerFactory);
    }

    /// <summary>
    /// Установить глобальный прокси для всех вариантов, кроме <see cref="ExchangeClientVariant.ApiProxyCheck"/>.
    /// Если прокси отключён, настройка применяется только к <see cref="ExchangeClientVariant.ApiKey"/>.
    /// </summary>
    public void SetGlobalProxy(CommonExchangeType type, ProxyConfigurationModel proxy)
    {
        // Starts from every enum value except ApiProxyCheck, so a global proxy never writes into
        // the key that the proxy-check overloads such as Binance(ProxyConfigurationModel) fill
        // with the proxy under test.
        var currentVariants = ClientVariants.Where(b =>
            b is not ExchangeClientVariant.ApiProxyCheck);

        // This Where chains lazily onto the first one, so the result is their intersection. With
        // ProxyMode.None the set shrinks to the single value ApiKey, and this call sends nothing
        // for the other variants.
        if (proxy.ProxyMode == ProxyMode.None) currentVariants = currentVariants.Where(b => b == ExchangeClientVariant.ApiKey);

        // No key is passed, so the environment check in SetSettings is skipped and the container
        // receives only the variant set. With a non-null proxy the early false return cannot
        // happen, and the log takes the global [Proxy] branch listing the variants.
        SetSettings(
            commonExchangeType: type,
            variants: currentVariants.ToHashSet(),
            proxy: proxy
        );
        
        
        // The event fires even when the switch applied nothing, as for BingXAI or TigerX, because
        // SetSettings returns normally there. Only an exchange type without a case, which throws,
        // stops it.
        OnGlobalProxyChanged(new GlobalProxyChangedParams(type, proxy));
    }

    /// <summary>
    /// Returns false when there is nothing to apply or when key names an environment the exchange
    /// does not support. Otherwise it returns true, including the cases where the switch
    /// deliberately applies nothing. apiKey and proxy may both be given, and the container then
    /// receives both.
    /// </summary>
    public bool SetSettings(
        CommonExchangeType commonExchangeType,
        VariantEnvironmentKey? key = null,
        HashSet<ExchangeClientVariant>? variants = null,
        ApiKeyConfigurationModel? apiKey = null,
        ProxyConfigurationModel? proxy = null
    )
    {
        // With neither model there is nothing to send, so the method stops before touching any
        // container and writes no log.
        if (apiKey == null && proxy == null)
        {
            return false;
        }
        
        if (key is not null)
        {
            // Only the environment half of the key is checked; the variant is not validated here.
            var (_, environment) = key.Value;
            
            // An environment not listed for commonExchangeType ends the call here. No container
            // sees the settings and nothing is logged.
            if (!ExchangeEnvironment.SupportedEnvironments[commonExchangeType].Contains(environment))
            {
                return false;
            }
        }
        
        switch (commonExchangeType)
        {
            case CommonExchangeType.Binance:

                // Even when TigerX passes the supported-environment check for Binance, nothing
                // reaches _binance for it. The method still logs the update and returns true.
                if (key is not null && key.Value.Environment.Equals(ExchangeEnvironment.TigerX))
                {
                    // Для окружения TigerX настройки не применяются
                    break;
                }
                
                // key, variants, apiKey and proxy are forwarded unchanged. How a single key and a
                // variant set are combined is decided by the container's SetNewSettings, not here.
                _binance.SetNewSettings(key, variants, apiKey, proxy);
                break;

            // From here on every exchange case forwards directly, with no environment exception
            // like the Binance one.
            case CommonExchangeType.Bybit:
                _bybit.SetNewSettings(key, variants, apiKey, proxy);
                break;

            case CommonExchangeType.OKX:
                _okx.SetNewSettings(key, variants, apiKey, proxy);
                break;

            case CommonExchangeType.Kucoin:
                _kucoin.SetNewSettings(key, variants, apiKey, proxy);
                break;

            case CommonExchangeType.Gate:
                _gate.SetNewSettings(key, variants, apiKey, proxy);
                break;

            case CommonExchangeType.Bitget:
                _bitget.SetNewSettings(key, variants, apiKey, proxy);
                break;

            case CommonExchangeType.Mexc:
                _mexc.SetNewSettings(key, variants, apiKey, proxy);
                break;

            case CommonExchangeType.HTX:
                _htx.SetNewSettings(key, variants, apiKey, proxy);
                break;

            case CommonExchangeType.HyperLiquid:
                _hyperLiquid.SetNewSettings(key, variants, apiKey, proxy);
                break;

            case CommonExchangeType.Upbit:
                _upbit.SetNewSettings(key, variants, apiKey, proxy);
                break;

            case CommonExchangeType.BingX:
                _bingX.SetNewSettings(key, variants, apiKey, proxy);
                break;

            case CommonExchangeType.Aster:
                _aster.SetNewSettings(key, variants, apiKey, proxy);
                break;

            case CommonExchangeType.Bitmart:
                _bitmart.SetNewSettings(key, variants, apiKey, proxy);
                break;

            case CommonExchangeType.Blofin:
                _blofin.SetNewSettings(key, variants, apiKey, proxy);
                break;

            case CommonExchangeType.Kraken:
                _kraken.SetNewSettings(key, variants, apiKey, proxy);
                break;

            case CommonExchangeType.CryptoCom:
                _cryptoCom.SetNewSettings(key, variants, apiKey, proxy);
                break;

            case CommonExchangeType.Coinbase:
                _coinbase.SetNewSettings(key, variants, apiKey, proxy);
                break;

            // These two exchange types have no container in this class. Settings for them are
            // accepted without effect: the method logs and returns true.
            case CommonExchangeType.BingXAI:
            case CommonExchangeType.TigerX:
                break;

            // Any enum value without a case throws. A new CommonExchangeType member therefore
            // needs its own case here before SetSettings, and so SetGlobalProxy, can be called for
            // it.
            default:
                throw new ArgumentOutOfRangeException(nameof(commonExchangeType), commonExchangeType, null);
        }

        // The branches run in priority order: an API-key update with a key wins, so passing both
        // models with a key logs only the [ApiKey] message. A call with apiKey but no key logs
        // only if it also carries proxy and variants.
        if (apiKey is not null && key is not null)
        {
            _logger.LogInformation("Configuration update [ApiKey] for {T}, varint - {V}, environment - {e}",
                commonExchangeType, key.Value.Variant,
                key.Value.Environment.DisplayName
            );
        }
        else if (proxy is not null && key is not null)
        {
            // Reached for proxy-only updates on one key, such as those made by the proxy-check
            // overloads below.
            _logger.LogInformation("Configuration update [Proxy] for {T}, varint - {V}, environment - {e}",
                commonExchangeType, key.Value.Variant,
                key.Value.Environment.DisplayName
            );
        }
        else if (proxy is not null && variants is not null)
        {
            // Used by SetGlobalProxy, which passes variants and no key; the variant set is joined
            // into one comma-separated string for the {V} placeholder.
            _logger.LogInformation("Global configuration update [Proxy] for {T}, varint - {V}", commonExchangeType,
                string.Join(", ", variants));
        }

        // Reached both when settings were forwarded and when a case skipped them. True means the
        // input passed validation, not that a container changed.
        return true;
    }

    // --- Binance.Net.BinanceRestClient ---
    public ConcreteExchangeClientDuo<BinanceRestClient, BinanceSocketClient> Binance(
        ProxyConfigurationModel proxyConfigurationModel)
    {
        // The proxy is written into ApiProxyCheck on the container's default environment and then
        // read back. Each call therefore targets the same key as earlier calls to this overload,
        // and SetGlobalProxy excludes this variant.
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiProxyCheck, _binance.DefaultEnvironment);
        SetSettings(CommonExchangeType.Binance, key, proxy: proxyConfigurationModel);
        return Binance(key);
    }
    
    /// <summary>Клиент для варианта <see cref="ExchangeClientVariant.ApiKeyCheck"/> с указанным API-ключом.</summary>
    public ConcreteExchangeClientDuo<BinanceRestClient, BinanceSocketClient> Binance(ApiKeyConfigurationModel apiKey)
    {
        // Unlike the proxy overload, the environment comes from the API-key model. Models for
        // different environments target different keys, while the variant is always ApiKeyCheck.
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiKeyCheck, apiKey.Environment);
        SetSettings(CommonExchangeType.Binance, key, apiKey: apiKey);
        return Binance(key);
    }

    /// <summary>Клиент для профиля <see cref="VariantEnvironmentKey"/>: общее окружение с <see cref="ExchangeClientVariant"/> или свой <see cref="ExchangeEnvironment"/> с тем же вариантом.</summary>
    public ConcreteExchangeClientDuo<BinanceRestClient, BinanceSocketClient> Binance(
        VariantEnvironmentKey key)
    {
        // Every Binance overload ends here; what the container returns for the key is decided by
        // its Get.
        return _binance.Get(key);
    }

    /// <summary>
    /// Overload for a plain variant: a null environment falls back to the container's own default.
    /// </summary>
    public ConcreteExchangeClientDuo<BinanceRestClient, BinanceSocketClient> Binance(
        ExchangeClientVariant variant,
        ExchangeEnvironment? environment = null)
    {
        // For example, Binance(ExchangeClientVariant.ApiKey) and
        // Binance(ExchangeClientVariant.ApiKey, _binance.DefaultEnvironment) build the same key
        // values and reach the same Get call.
        return Binance(
            new VariantEnvironmentKey(variant, environment ?? _binance.DefaultEnvironment)
        );
    }

    // --- Bybit.Net.BybitRestClient ---
    public ConcreteExchangeClientDuo<BybitRestClient, BybitSocketClient> Bybit(
        ProxyConfigurationModel proxyConfigurationModel)
    {
        // Same write-then-read order as Binance, but the default environment is taken from _bybit.
        // Each exchange's check key uses its own container's default.
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiProxyCheck, _bybit.DefaultEnvironment);
        SetSettings(CommonExchangeType.Bybit, key, proxy: proxyConfigurationModel);
        return Bybit(key);
    }

    public ConcreteExchangeClientDuo<BybitRestClient, BybitSocketClient> Bybit(
        ApiKeyConfigurationModel apiKey)
    {
        // A Bybit model for a non-default environment is written to and read from that
        // environment, not _bybit.DefaultEnvironment.
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiKeyCheck, apiKey.Environment);
        SetSettings(CommonExchangeType.Bybit, key, apiKey: apiKey);
        return Bybit(key);
    }

    public ConcreteExchangeClientDuo<BybitRestClient, BybitSocketClient> Bybit(
        VariantEnvironmentKey key)
    {
        // Read-only path: nothing is configured here, and any settings for this key must come from
        // earlier SetSettings or SetGlobalProxy calls.
        return _bybit.Get(key);
    }

    public ConcreteExchangeClientDuo<BybitRestClient, BybitSocketClient> Bybit(
        ExchangeClientVariant variant,
        ExchangeEnvironment? environment = null
    )
    {
        return Bybit(new VariantEnvironmentKey(variant, environment ?? _bybit.DefaultEnvironment));
    }

    // --- OKX.Net.OKXRestClient ---
    public ConcreteExchangeClientDuo<OKXRestClient, OKXSocketClient> OKX(
        ProxyConfigurationModel proxyConfigurationModel)
    {
        // The proxy is written only into _okx, so a proxy check on OKX does not reach any other
        // exchange's container.
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiProxyCheck, _okx.DefaultEnvironment);
        SetSettings(CommonExchangeType.OKX, key, proxy: proxyConfigurationModel);
        return OKX(key);
    }

    public ConcreteExchangeClientDuo<OKXRestClient, OKXSocketClient> OKX(
        ApiKeyConfigurationModel apiKey)
    {
        // Two callers checking different OKX keys on the same environment both write to
        // (ApiKeyCheck, that environment) before reading it.
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiKeyCheck, apiKey.Environment);
        SetSettings(CommonExchangeType.OKX, key, apiKey: apiKey);
        return OKX(key);
    }

    public ConcreteExchangeClientDuo<OKXRestClient, OKXSocketClient> OKX(
        VariantEnvironmentKey key)
    {
        return _okx.Get(key);
    }

    public ConcreteExchangeClientDuo<OKXRestClient, OKXSocketClient> OKX(
        ExchangeClientVariant variant,
        ExchangeEnvironment? environment = null
    )
    {
        // A null environment gives _okx.DefaultEnvironment; an explicit one is used as given.
        return OKX(new VariantEnvironmentKey(variant, environment ?? _okx.DefaultEnvironment));
    }

    // --- Kucoin.Net.KucoinRestClient ---
    public ConcreteExchangeClientDuo<KucoinRestClient, KucoinSocketClient> Kucoin(
        ProxyConfigurationModel proxyConfigurationModel)
    {
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiProxyCheck, _kucoin.DefaultEnvironment);
        // The named proxy argument leaves apiKey null. SetSettings passes only the proxy to
        // _kucoin.SetNewSettings and logs a [Proxy] update naming ApiProxyCheck.
        SetSettings(CommonExchangeType.Kucoin, key, proxy: proxyConfigurationModel);
        return Kucoin(key);
    }

    public ConcreteExchangeClientDuo<KucoinRestClient, KucoinSocketClient> Kucoin(
        ApiKeyConfigurationModel apiKey)
    {
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiKeyCheck, apiKey.Environment);
        // Passing only apiKey makes the log record an [ApiKey] update with variant ApiKeyCheck and
        // the display name of the model's environment.
        SetSettings(CommonExchangeType.Kucoin, key, apiKey: apiKey);
        return Kucoin(key);
    }

    public ConcreteExchangeClientDuo<KucoinRestClient, KucoinSocketClient> Kucoin(
        VariantEnvironmentKey key)
    {
        // Accepts any key; no environment validation happens on this read path, only on
        // SetSettings.
        return _kucoin.Get(key);
    }

    public ConcreteExchangeClientDuo<KucoinRestClient, KucoinSocketClient> Kucoin(
        ExchangeClientVariant variant,
        ExchangeEnvironment? environment = null
    )
    {
        return Kucoin(new VariantEnvironmentKey(variant, environment ?? _kucoin.DefaultEnvironment));
    }

    // --- GateIo.Net.GateIoRestClient ---
    public ConcreteExchangeClientDuo<GateIoRestClient, GateIoSocketClient> Gate(
        ProxyConfigurationModel proxyConfigurationModel)
    {
        // The exchange type is named Gate while the clients come from the GateIo library; the
        // switch maps Gate to _gate.
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiProxyCheck, _gate.DefaultEnvironment);
        SetSettings(CommonExchangeType.Gate, key, proxy: proxyConfigurationModel);
        return Gate(key);
    }

    public ConcreteExchangeClientDuo<GateIoRestClient, GateIoSocketClient> Gate(
        ApiKeyConfigurationModel apiKey)
    {
        // The check key is built before SetSettings runs, so the same key value is used for both
        // the write and the read that follows.
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiKeyCheck, apiKey.Environment);
        SetSettings(CommonExchangeType.Gate, key, apiKey: apiKey);
        return Gate(key);
    }

    public ConcreteExchangeClientDuo<GateIoRestClient, GateIoSocketClient> Gate(
        VariantEnvironmentKey key)
    {
        return _gate.Get(key);
    }

    public ConcreteExchangeClientDuo<GateIoRestClient, GateIoSocketClient> Gate(
        ExchangeClientVariant variant,
        ExchangeEnvironment? environment = null
    )
    {
        return Gate(new VariantEnvironmentKey(variant, environment ?? _gate.DefaultEnvironment));
    }

    // --- Bitget.Net.BitgetRestClient ---
    public ConcreteExchangeClientDuo<BitgetRestClient, BitgetSocketClient> Bitget(
        ProxyConfigurationModel proxyConfigurationModel)
    {
        // Bitget uses the same proxy-check key shape: ApiProxyCheck with _bitget's default
        // environment.
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiProxyCheck, _bitget.DefaultEnvironment);
        SetSettings(CommonExchangeType.Bitget, key, proxy: proxyConfigurationModel);
        return Bitget(key);
    }

    public ConcreteExchangeClientDuo<BitgetRestClient, BitgetSocketClient> Bitget(
        ApiKeyConfigurationModel apiKey)
    {
        // The environment in the key is copied from the model as is; SetSettings decides whether
        // it is supported for Bitget.
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiKeyCheck, apiKey.Environment);
        SetSettings(CommonExchangeType.Bitget, key, apiKey: apiKey);
        return Bitget(key);
    }

    public ConcreteExchangeClientDuo<BitgetRestClient, BitgetSocketClient> Bitget(
        VariantEnvironmentKey key)
    {
        return _bitget.Get(key);
    }

    public ConcreteExchangeClientDuo<BitgetRestClient, BitgetSocketClient> Bitget(
        ExchangeClientVariant variant,
        ExchangeEnvironment? environment = null
    )
    {
        return Bitget(new VariantEnvironmentKey(variant, environment ?? _bitget.DefaultEnvironment));
    }

    // --- Mexc.Net.MexcRestClient ---
    public ConcreteExchangeClientDuo<MexcRestClient, MexcSocketClient> Mexc(
        ProxyConfigurationModel proxyConfigurationModel)
    {
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiProxyCheck, _mexc.DefaultEnvironment);
        // SetSettings with Mexc routes to _mexc.SetNewSettings; the return value does not change
        // which key is read next.
        SetSettings(CommonExchangeType.Mexc, key, proxy: proxyConfigurationModel);
        return Mexc(key);
    }

    public ConcreteExchangeClientDuo<MexcRestClient, MexcSocketClient> Mexc(
        ApiKeyConfigurationModel apiKey)
    {
        // The API-key check key for Mexc is (ApiKeyCheck, apiKey.Environment).
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiKeyCheck, apiKey.Environment);
        SetSettings(CommonExchangeType.Mexc, key, apiKey: apiKey);
        return Mexc(key);
    }

    public ConcreteExchangeClientDuo<MexcRestClient, MexcSocketClient> Mexc(
        VariantEnvironmentKey key)
    {
        return _mexc.Get(key);
    }

    public ConcreteExchangeClientDuo<MexcRestClient, MexcSocketClient> Mexc(
        ExchangeClientVariant variant,
        ExchangeEnvironment? environment = null
    )
    {
        return Mexc(new VariantEnvironmentKey(variant, environment ?? _mexc.DefaultEnvironment));
    }

    // --- HTX.Net.HTXRestClient ---
    public ConcreteExchangeClientDuo<HTXRestClient, HTXSocketClient> HTX(
        ProxyConfigurationModel proxyConfigurationModel)
    {
        // The HTX check flow writes into ApiProxyCheck on _htx's default environment and then
        // reads that key.
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiProxyCheck, _htx.DefaultEnvironment);
        SetSettings(CommonExchangeType.HTX, key, proxy: proxyConfigurationModel);
        return HTX(key);
    }

    public ConcreteExchangeClientDuo<HTXRestClient, HTXSocketClient> HTX(
        ApiKeyConfigurationModel apiKey)
    {
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiKeyCheck, apiKey.Environment);
        SetSettings(CommonExchangeType.HTX, key, apiKey: apiKey);
        return HTX(key);
    }

    public ConcreteExchangeClientDuo<HTXRestClient, HTXSocketClient> HTX(
        VariantEnvironmentKey key)
    {
        // Returns the HTX client pair held or built by _htx for this key.
        return _htx.Get(key);
    }

    public ConcreteExchangeClientDuo<HTXRestClient, HTXSocketClient> HTX(
        ExchangeClientVariant variant,
        ExchangeEnvironment? environment = null
    )
    {
        return HTX(new VariantEnvironmentKey(variant, environment ?? _htx.DefaultEnvironment));
    }

    // --- HyperLiquid.Net.HyperLiquidRestClient ---
    public ConcreteExchangeClientDuo<HyperLiquidRestClient, HyperLiquidSocketClient> HyperLiquid(
        ProxyConfigurationModel proxyConfigurationModel)
    {
        // HyperLiquid follows the same write-then-read order. The proxy is logged against the
        // display name of _hyperLiquid's default environment.
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiProxyCheck, _hyperLiquid.DefaultEnvironment);
        SetSettings(CommonExchangeType.HyperLiquid, key, proxy: proxyConfigurationModel);
        return HyperLiquid(key);
    }

    public ConcreteExchangeClientDuo<HyperLiquidRestClient, HyperLiquidSocketClient> HyperLiquid(
        ApiKeyConfigurationModel apiKey)
    {
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiKeyCheck, apiKey.Environment);
        SetSettings(CommonExchangeType.HyperLiquid, key, apiKey: apiKey);
        return HyperLiquid(key);
    }

    public ConcreteExchangeClientDuo<HyperLiquidRestClient, HyperLiquidSocketClient> HyperLiquid(
        VariantEnvironmentKey key)
    {
        return _hyperLiquid.Get(key);
    }

    public ConcreteExchangeClientDuo<HyperLiquidRestClient, HyperLiquidSocketClient> HyperLiquid(
        ExchangeClientVariant variant,
        ExchangeEnvironment? environment = null
    )
    {
        // The key is built inline from the variant and the chosen environment before the key
        // overload runs.
        return HyperLiquid(
            new VariantEnvironmentKey(variant, environment ?? _hyperLiquid.DefaultEnvironment)
        );
    }

    // --- Upbit.Net.UpbitRestClient ---
    public ConcreteExchangeClientDuo<UpbitRestClient, UpbitSocketClient> Upbit(
        ProxyConfigurationModel proxyConfigurationModel)
    {
        // Upbit proxy checks write into _upbit only, on its default environment.
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiProxyCheck, _upbit.DefaultEnvironment);
        SetSettings(CommonExchangeType.Upbit, key, proxy: proxyConfigurationModel);
        return Upbit(key);
    }

    public ConcreteExchangeClientDuo<UpbitRestClient, UpbitSocketClient> Upbit(
        ApiKeyConfigurationModel apiKey)
    {
        // The environment for the Upbit check key comes from the model, not from _upbit's default.
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiKeyCheck, apiKey.Environment);
        SetSettings(CommonExchangeType.Upbit, key, apiKey: apiKey);
        return Upbit(key);
    }

    public ConcreteExchangeClientDuo<UpbitRestClient, UpbitSocketClient> Upbit(
        VariantEnvironmentKey key)
    {
        return _upbit.Get(key);
    }

    public ConcreteExchangeClientDuo<UpbitRestClient, UpbitSocketClient> Upbit(
        ExchangeClientVariant variant,
        ExchangeEnvironment? environment = null
    )
    {
        return Upbit(new VariantEnvironmentKey(variant, environment ?? _upbit.DefaultEnvironment));
    }

    // --- BingX.Net.BingXRestClient ---
    public ConcreteExchangeClientDuo<BingXRestClient, BingXSocketClient> BingX(
        ProxyConfigurationModel proxyConfigurationModel)
    {
        // A BingX proxy check goes to _bingX. BingXAI is a separate exchange type with no
        // container, so these accessors never serve it.
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiProxyCheck, _bingX.DefaultEnvironment);
        SetSettings(CommonExchangeType.BingX, key, proxy: proxyConfigurationModel);
        return BingX(key);
    }

    public ConcreteExchangeClientDuo<BingXRestClient, BingXSocketClient> BingX(
        ApiKeyConfigurationModel apiKey)
    {
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiKeyCheck, apiKey.Environment);
        SetSettings(CommonExchangeType.BingX, key, apiKey: apiKey);
        return BingX(key);
    }

    public ConcreteExchangeClientDuo<BingXRestClient, BingXSocketClient> BingX(
        VariantEnvironmentKey key)
    {
        return _bingX.Get(key);
    }

    public ConcreteExchangeClientDuo<BingXRestClient, BingXSocketClient> BingX(
        ExchangeClientVariant variant,
        ExchangeEnvironment? environment = null
    )
    {
        return BingX(new VariantEnvironmentKey(variant, environment ?? _bingX.DefaultEnvironment));
    }

    // --- Aster.Net.AsterRestClient ---
    public ConcreteExchangeClientDuo<AsterRestClient, AsterSocketClient> Aster(
        ProxyConfigurationModel proxyConfigurationModel)
    {
        // Aster uses the same ApiProxyCheck key on its container's default environment.
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiProxyCheck, _aster.DefaultEnvironment);
        SetSettings(CommonExchangeType.Aster, key, proxy: proxyConfigurationModel);
        return Aster(key);
    }

    public ConcreteExchangeClientDuo<AsterRestClient, AsterSocketClient> Aster(
        ApiKeyConfigurationModel apiKey)
    {
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiKeyCheck, apiKey.Environment);
        SetSettings(CommonExchangeType.Aster, key, apiKey: apiKey);
        return Aster(key);
    }

    public ConcreteExchangeClientDuo<AsterRestClient, AsterSocketClient> Aster(
        VariantEnvironmentKey key)
    {
        return _aster.Get(key);
    }

    public ConcreteExchangeClientDuo<AsterRestClient, AsterSocketClient> Aster(
        ExchangeClientVariant variant,
        ExchangeEnvironment? environment = null
    )
    {
        return Aster(new VariantEnvironmentKey(variant, environment ?? _aster.DefaultEnvironment));
    }

    // --- BitMart.Net.BitMartRestClient ---
    public ConcreteExchangeClientDuo<BitMartRestClient, BitMartSocketClient> Bitmart(
        ProxyConfigurationModel proxyConfigurationModel)
    {
        // Bitmart is the exchange type and accessor name here, while the client types come from
        // the BitMart library.
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiProxyCheck, _bitmart.DefaultEnvironment);
        SetSettings(CommonExchangeType.Bitmart, key, proxy: proxyConfigurationModel);
        return Bitmart(key);
    }

    public ConcreteExchangeClientDuo<BitMartRestClient, BitMartSocketClient> Bitmart(
        ApiKeyConfigurationModel apiKey)
    {
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiKeyCheck, apiKey.Environment);
        SetSettings(CommonExchangeType.Bitmart, key, apiKey: apiKey);
        return Bitmart(key);
    }

    public ConcreteExchangeClientDuo<BitMartRestClient, BitMartSocketClient> Bitmart(
        VariantEnvironmentKey key)
    {
        return _bitmart.Get(key);
    }

    public ConcreteExchangeClientDuo<BitMartRestClient, BitMartSocketClient> Bitmart(
        ExchangeClientVariant variant,
        ExchangeEnvironment? environment = null
    )
    {
        return Bitmart(new VariantEnvironmentKey(variant, environment ?? _bitmart.DefaultEnvironment));
    }

    // --- BloFin.Net.BloFinRestClient ---
    public ConcreteExchangeClientDuo<BloFinRestClient, BloFinSocketClient> Blofin(
        ProxyConfigurationModel proxyConfigurationModel)
    {
        // Blofin proxy checks go through SetSettings like the others; the broker ID set below
        // travels separately.
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiProxyCheck, _blofin.DefaultEnvironment);
        SetSettings(CommonExchangeType.Blofin, key, proxy: proxyConfigurationModel);
        return Blofin(key);
    }

    public ConcreteExchangeClientDuo<BloFinRestClient, BloFinSocketClient> Blofin(
        ApiKeyConfigurationModel apiKey)
    {
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiKeyCheck, apiKey.Environment);
        SetSettings(CommonExchangeType.Blofin, key, apiKey: apiKey);
        return Blofin(key);
    }

    public ConcreteExchangeClientDuo<BloFinRestClient, BloFinSocketClient> Blofin(VariantEnvironmentKey key)
    {
        return _blofin.Get(key);
    }

    public ConcreteExchangeClientDuo<BloFinRestClient, BloFinSocketClient> Blofin(
        ExchangeClientVariant variant,
        ExchangeEnvironment? environment = null
    )
    {
        return Blofin(new VariantEnvironmentKey(variant, environment ?? _blofin.DefaultEnvironment));
    }

    /// <summary>
    /// Устанавливает Broker ID для запросов Blofin.
    /// </summary>
    public void SetBlofinBrokerId(string brokerId)
    {
        // The broker ID goes straight to _blofin without passing through SetSettings. It is not
        // checked against an environment, not logged here, and its use in requests is handled
        // inside the container.
        _blofin.SetBrokerId(brokerId);
    }

    // --- Kraken.Net.KrakenRestClient ---
    public ConcreteExchangeClientDuo<KrakenRestClient, KrakenSocketClient> Kraken(
        ProxyConfigurationModel proxyConfigurationModel)
    {
        // Kraken's proxy check key is ApiProxyCheck on _kraken's default environment.
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiProxyCheck, _kraken.DefaultEnvironment);
        SetSettings(CommonExchangeType.Kraken, key, proxy: proxyConfigurationModel);
        return Kraken(key);
    }

    public ConcreteExchangeClientDuo<KrakenRestClient, KrakenSocketClient> Kraken(
        ApiKeyConfigurationModel apiKey)
    {
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiKeyCheck, apiKey.Environment);
        SetSettings(CommonExchangeType.Kraken, key, apiKey: apiKey);
        return Kraken(key);
    }

    public ConcreteExchangeClientDuo<KrakenRestClient, KrakenSocketClient> Kraken(
        VariantEnvironmentKey key)
    {
        return _kraken.Get(key);
    }

    public ConcreteExchangeClientDuo<KrakenRestClient, KrakenSocketClient> Kraken(
        ExchangeClientVariant variant,
        ExchangeEnvironment? environment = null
    )
    {
        return Kraken(new VariantEnvironmentKey(variant, environment ?? _kraken.DefaultEnvironment));
    }

    // --- CryptoCom.Net.CryptoComRestClient ---
    public ConcreteExchangeClientDuo<CryptoComRestClient, CryptoComSocketClient> CryptoCom(
        ProxyConfigurationModel proxyConfigurationModel)
    {
        // CryptoCom follows the same write-then-read order through _cryptoCom.
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiProxyCheck, _cryptoCom.DefaultEnvironment);
        SetSettings(CommonExchangeType.CryptoCom, key, proxy: proxyConfigurationModel);
        return CryptoCom(key);
    }

    public ConcreteExchangeClientDuo<CryptoComRestClient, CryptoComSocketClient> CryptoCom(
        ApiKeyConfigurationModel apiKey)
    {
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiKeyCheck, apiKey.Environment);
        SetSettings(CommonExchangeType.CryptoCom, key, apiKey: apiKey);
        return CryptoCom(key);
    }

    public ConcreteExchangeClientDuo<CryptoComRestClient, CryptoComSocketClient> CryptoCom(
        VariantEnvironmentKey key)
    {
        return _cryptoCom.Get(key);
    }

    public ConcreteExchangeClientDuo<CryptoComRestClient, CryptoComSocketClient> CryptoCom(
        ExchangeClientVariant variant,
        ExchangeEnvironment? environment = null
    )
    {
        return CryptoCom(new VariantEnvironmentKey(variant, environment ?? _cryptoCom.DefaultEnvironment));
    }

    // --- Coinbase.Net.CoinbaseRestClient ---
    public ConcreteExchangeClientDuo<CoinbaseRestClient, CoinbaseSocketClient> Coinbase(
        ProxyConfigurationModel proxyConfigurationModel)
    {
        // Coinbase proxy checks write into _coinbase, then read the same key back.
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiProxyCheck, _coinbase.DefaultEnvironment);
        SetSettings(CommonExchangeType.Coinbase, key, proxy: proxyConfigurationModel);
        return Coinbase(key);
    }

    public ConcreteExchangeClientDuo<CoinbaseRestClient, CoinbaseSocketClient> Coinbase(
        ApiKeyConfigurationModel apiKey)
    {
        var key = new VariantEnvironmentKey(ExchangeClientVariant.ApiKeyCheck, apiKey.Environment);
        SetSettings(CommonExchangeType.Coinbase, key, apiKey: apiKey);
        return Coinbase(key);
    }

    public ConcreteExchangeClientDuo<CoinbaseRestClient, CoinbaseSocketClient> Coinbase(
        VariantEnvironmentKey key)
    {
        return _coinbase.Get(key);
    }

    public ConcreteExchangeClientDuo<CoinbaseRestClient, CoinbaseSocketClient> Coinbase(
        ExchangeClientVariant variant,
        ExchangeEnvironment? environment = null
    )
    {
        // Same fallback as the other variant overloads: a null environment means
        // _coinbase.DefaultEnvironment.
        return Coinbase(new VariantEnvironmentKey(variant, environment ?? _coinbase.DefaultEnvironment));
    }
}
