/*
 * Wraps an exchange's REST API over HTTP. Each public call copies its request object into a string
 * dictionary, skipping absent fields. It then places that dictionary in the URL query string for
 * GET, or serializes it into a JSON body for POST and DELETE, and passes the request message and
 * the same dictionary to SendTigerXHttp. The server URL, key, secret and HttpClient are set by the
 * constructors or replaced as a group by SetApiKey. Timestamps are local UTC seconds plus an
 * offset measured from the server's time endpoint under a lock, and GenerateHmacSha256 turns a
 * parameter dictionary, a secret and a postfix into a lowercase hex HMAC-SHA256.
 */
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;
using JalbeDex.ApplicationCore.Utilities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.TigerX;

public sealed partial class TigerXApi : IDisposable
{
    /// <summary>
    /// Seconds to add to the local clock to match the server. It is static, so a correction made by
    /// one instance changes the timestamps of every instance.
    /// </summary>
    public static long TimeOffsetS { get; private set; } = 0;
    /// <summary>
    /// Per instance and set only after a server time fetch succeeds, so a failed fetch is tried
    /// again on the next timestamp request.
    /// </summary>
    private bool _timeCorrected = false;

    /// <summary>
    /// Taken by GetTimeStampAsync around the check of _timeCorrected and the correction, so
    /// concurrent first callers wait instead of each fetching the server time.
    /// </summary>
    private readonly PFLock _syncLock = new(1, 1)
;
    /// <summary>
    /// Base URL that every endpoint constant is appended to; it always comes from an entry of
    /// TigerXServerConfig.Endpoints.
    /// </summary>
    private string _serverUrl = string.Empty;
    private string _apiKey = string.Empty;
    private string _apiSecret = string.Empty;
    private readonly ILogger<TigerXApi> _logger;
    /// <summary>
    /// Reassigned on every SetApiKey call and by the proxy constructor; the current instance is the
    /// one Dispose releases.
    /// </summary>
    private HttpClient _httpClient;

    /// <summary>
    /// AllowReadingFromString lets numeric fields arrive as JSON strings such as "0.5";
    /// WhenWritingNull omits null properties on output.
    /// </summary>
    private static readonly JsonSerializerOptions JsonSerializerOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        NumberHandling = JsonNumberHandling.AllowReadingFromString
    };

    public TigerXApi(ILogger<TigerXApi> logger)
    {
        // SetApiKey(null) gives the instance a usable default state: the first configured
        // endpoint, an empty key and secret, and a client with no proxy.
        _logger = logger;
        SetApiKey(null);
    }

    /// <summary>
    /// True only after SetApiKey received a model whose Key is non-empty; the logger and proxy
    /// constructors both leave it false.
    /// </summary>
    public bool HasApiKey => !string.IsNullOrEmpty(_apiKey);

    /// <summary>
    /// The chained constructor first builds the default unproxied client, and SetApiKey then
    /// replaces it with one built from the model.
    /// </summary>
    public TigerXApi(ApiKeyConfigurationModel apiKeyConfigurationModel) : this(new NullLogger<TigerXApi>())
    {
        SetApiKey(apiKeyConfigurationModel);
    }

    public TigerXApi(WebProxy webProxy) : this(new NullLogger<TigerXApi>())
    {
        // Uses the first entry in the enumeration order of Endpoints; First throws
        // InvalidOperationException if the collection is empty.
        TigerXEndpoints endpoints = TigerXServerConfig.Endpoints.Values.First();
        _serverUrl = endpoints.Http;
        // UseProxy follows whether a proxy was passed, so a null argument gives a direct
        // connection; the key and secret stay empty from the chained constructor.
        _httpClient = new HttpClient(new HttpClientHandler
        {
            Proxy = webProxy,
            UseProxy = webProxy != null
        });
    }

    /// <summary>
    /// A non-null model selects the endpoint by its TigerXServer value and takes its key, secret
    /// and proxy. Null resets to the first endpoint with no credentials and no proxy. Either way a
    /// new HttpClient is created.
    /// </summary>
    public void SetApiKey(ApiKeyConfigurationModel? apiKeyConfigurationModel)
    {
        if (apiKeyConfigurationModel is not null)
        {
            TigerXEndpoints endpoints = TigerXServerConfig.Endpoints[apiKeyConfigurationModel.TigerXServer];
            _serverUrl = endpoints.Http;
            WebProxy? webProxy = apiKeyConfigurationModel.ProxyConfigurationModel.WebProxy;
            _apiKey = apiKeyConfigurationModel.Key;
            _apiSecret = apiKeyConfigurationModel.Secret;

            _httpClient = new HttpClient(new HttpClientHandler
            {
                Proxy = webProxy,
                UseProxy = webProxy != null
            });
        }
        else
        {
            TigerXEndpoints endpoints = TigerXServerConfig.Endpoints.Values.First();
            _serverUrl = endpoints.Http;
            _apiKey = string.Empty;
            _apiSecret = string.Empty;

            _httpClient = new HttpClient(new HttpClientHandler
            {
                Proxy = null,
                UseProxy = false
            });
        }
    }

    public async Task<TigerXResult<object>> CheckAvailability(CancellationToken cancellationToken = default)
    {
        // Requests the bare base URL with no path or parameters.
        string requestUri = _serverUrl ?? Constants.vk.TigerXDefaultHttp;
        HttpRequestMessage httpRequestMessage = new(HttpMethod.Get, new Uri(requestUri));

        TigerXResult<object> result = await SendTigerXHttp<object>(httpRequestMessage, null, cancellationToken);
        // Success is forced to true on whatever comes back, so this reports only that the call
        // returned without throwing, not the server's status.
        result.Success = true;
        return result;
    }
    /// <summary>
    /// Sends through _httpClient directly rather than SendTigerXHttp and passes no parameters. A
    /// non-2xx status yields null, which CorrectTime treats as "not corrected yet".
    /// </summary>
    private async Task<GetServerTimeResponseData?> GetServerTime(CancellationToken cancellationToken)
    {
        string url = _serverUrl + Constants.vk.TigerXEndpointTime;
        HttpRequestMessage httpRequestMessage = new(HttpMethod.Get, url);

        HttpResponseMessage httpResponseMessage = await _httpClient.SendAsync(httpRequestMessage, cancellationToken);

        // ReadFromJsonAsync uses the web serializer defaults, so property names match
        // case-insensitively.
        return httpResponseMessage.IsSuccessStatusCode
            ? await httpResponseMessage.Content.ReadFromJsonAsync<GetServerTimeResponseData>(cancellationToken: cancellationToken)
            : null;
    }

    /// <summary>
    /// Sends DELETE with the symbol in a JSON body, e.g. {"sym":"BTC"} if the constant is "sym".
    /// The same dictionary also goes to SendTigerXHttp.
    /// </summary>
    public async Task<TigerXResult<ClosePositionResponseData>> ClosePosition(ClosePositionRequest request, CancellationToken cancellationToken = default)
    {
        Dictionary<string, string?> queryParameters = new();
        AddQueryParameter(queryParameters, Constants.vk.Sym, request.Sym);

        string requestUri = _serverUrl + Constants.vk.TigerXEndpointPositions;
        // A fresh default JsonSerializerOptions writes dictionary keys exactly as the constant
        // strings, without the camelCase policy of the static options.
        string json = JsonSerializer.Serialize(queryParameters.Where(x => x.Value != null).ToDictionary(x => x.Key, x => x.Value), new JsonSerializerOptions());
        HttpRequestMessage httpRequestMessage = new(HttpMethod.Delete, requestUri)
        {
            Content = new StringContent(json, Encoding.UTF8, Constants.vk.ApplicationJson)
        };

        TigerXResult<ClosePositionResponseData> result = await SendTigerXHttp<ClosePositionResponseData>(httpRequestMessage, queryParameters, cancellationToken);
        return result;
    }

    public async Task<TigerXResult<GetAlgoOrdersResponseData>> GetOpenAlgoOrdersAsync(GetAlgoOrdersRequest request, CancellationToken cancellationToken = default)
    {
        Dictionary<string, string?> queryParameters = new();
        AddQueryParameter(queryParameters, Constants.vk.Sym, request.Sym);
        // Enum values are sent as their upper-cased member names; null optionals are omitted by
        // AddQueryParameter.
        AddQueryParameter(queryParameters, Constants.vk.Exchange, request.Exchange?.ToString().ToUpperInvariant());
        AddQueryParameter(queryParameters, Constants.vk.BusinessType, request.BusinessType?.ToString().ToUpperInvariant());
        AddQueryParameter(queryParameters, Constants.vk.Begin, request.Begin?.ToString());
        AddQueryParameter(queryParameters, Constants.vk.End, request.End?.ToString());
        AddQueryParameter(queryParameters, Constants.vk.Page, request.Page?.ToString(CultureInfo.InvariantCulture));
        AddQueryParameter(queryParameters, Constants.vk.PageSize, request.PageSize?.ToString(CultureInfo.InvariantCulture));

        // Parameters go into the URL here rather than a body; an empty dictionary yields an empty
        // query and just the endpoint path.
        UriBuilder builder = new(_serverUrl + Constants.vk.TigerXEndpointOpenAlgoOrders)
        {
            Query = BuildQueryString(queryParameters)
        };

        HttpRequestMessage httpRequestMessage = new(HttpMethod.Get, builder.Uri);
        TigerXResult<GetAlgoOrdersResponseData> result = await SendTigerXHttp<GetAlgoOrdersResponseData>(httpRequestMessage, queryParameters, cancellationToken);
        return result;
    }

    /// <summary>
    /// With no ExchangeType the dictionary stays empty, and the body is serialized as "{}".
    /// </summary>
    public async Task<TigerXResult<CancelAllOrdersResponseData>> CancelAllOrdersAsync(CancelAllOrdersRequest request, CancellationToken cancellationToken = default)
    {
        Dictionary<string, string?> queryParameters = new();

        if (request.ExchangeType.HasValue)
            AddQueryParameter(queryParameters, Constants.vk.ExchangeType, request.ExchangeType.Value.ToString().ToUpperInvariant());

        string requestUri = _serverUrl + Constants.vk.TigerXEndpointCancelAllOrders;
        string json = JsonSerializer.Serialize(queryParameters.Where(x => x.Value != null).ToDictionary(x => x.Key, x => x.Value), new JsonSerializerOptions());
        HttpRequestMessage httpRequestMessage = new(HttpMethod.Delete, requestUri)
        {
            Content = new StringContent(json, Encoding.UTF8, Constants.vk.ApplicationJson)
        };

        TigerXResult<CancelAllOrdersResponseData> result = await SendTigerXHttp<CancelAllOrdersResponseData>(httpRequestMessage, queryParameters, cancellationToken);
        return result;
    }

    /// <summary>
    /// Either identifier may be supplied; whichever is null is left out of the body and the
    /// dictionary.
    /// </summary>
    public async Task<TigerXResult<CancelAlgoOrderResponseData>> CancelAlgoOrderAsync(CancelAlgoOrderRequest request, CancellationToken cancellationToken = default)
    {
        Dictionary<string, string?> queryParameters = new();
        AddQueryParameter(queryParameters, Constants.vk.AlgoOrderId, request.AlgoOrderId);
        AddQueryParameter(queryParameters, Constants.vk.ClientOrderId, request.ClientOrderId);

        string requestUri = _serverUrl + Constants.vk.TigerXEndpointAlgoOrder;
        string json = JsonSerializer.Serialize(queryParameters.Where(x => x.Value != null).ToDictionary(x => x.Key, x => x.Value), new JsonSerializerOptions());
        HttpRequestMessage httpRequestMessage = new(HttpMethod.Delete, requestUri)
        {
            Content = new StringContent(json, Encoding.UTF8, Constants.vk.ApplicationJson)
        };

        TigerXResult<CancelAlgoOrderResponseData> result = await SendTigerXHttp<CancelAlgoOrderResponseData>(httpRequestMessage, queryParameters, cancellationToken);
        return result;
    }
    public async Task<TigerXResult<PlaceAlgoOrderResponseData>> PlaceAlgoOrderAsync(PlaceAlgoOrderRequest request, CancellationToken cancellationToken = default)
    {
        Dictionary<string, string?> queryParameters = new();
        AddQueryParameter(queryParameters, Constants.vk.ClientOrderId, request.ClientOrderId);
        // AlgoOrderType and ConditionType are added on every call via ToWireName, while the
        // nullable enums are added only when set.
        AddQueryParameter(queryParameters, Constants.vk.AlgoOrderType, request.AlgoOrderType.ToWireName());
        AddQueryParameter(queryParameters, Constants.vk.Sym, request.Sym);
        AddQueryParameter(queryParameters, Constants.vk.Side, request.Side?.ToWireName());
        AddQueryParameter(queryParameters, Constants.vk.LimitPrice, request.LimitPrice);
        AddQueryParameter(queryParameters, Constants.vk.OrderQty, request.OrderQty);
        AddQueryParameter(queryParameters, Constants.vk.PositionSide, request.PositionSide?.ToWireName());
        // ReduceOnly maps to the True or False constants and is omitted entirely when unset.
        AddQueryParameter(queryParameters, Constants.vk.ReduceOnly, request.ReduceOnly.HasValue ? (request.ReduceOnly.Value ? Constants.vk.True : Constants.vk.False) : null);
        AddQueryParameter(queryParameters, Constants.vk.ConditionType, request.ConditionType.ToWireName());
        AddQueryParameter(queryParameters, Constants.vk.ConditionalTriggerPrice, request.ConditionalTriggerPrice);
        AddQueryParameter(queryParameters, Constants.vk.ConditionalTriggerType, request.ConditionalTriggerType?.ToWireName());
        AddQueryParameter(queryParameters, Constants.vk.ConditionalPrice, request.ConditionalPrice);
        AddQueryParameter(queryParameters, Constants.vk.TpTriggerPrice, request.TpTriggerPrice);
        AddQueryParameter(queryParameters, Constants.vk.TpTriggerType, request.TpTriggerType?.ToWireName());
        AddQueryParameter(queryParameters, Constants.vk.TpPrice, request.TpPrice);
        AddQueryParameter(queryParameters, Constants.vk.SlTriggerPrice, request.SlTriggerPrice);
        AddQueryParameter(queryParameters, Constants.vk.SlTriggerType, request.SlTriggerType?.ToWireName());
        AddQueryParameter(queryParameters, Constants.vk.SlPrice, request.SlPrice);

        string requestUri = _serverUrl + Constants.vk.TigerXEndpointAlgoOrder;
        string json = JsonSerializer.Serialize(queryParameters.Where(x => x.Value != null).ToDictionary(x => x.Key, x => x.Value), new JsonSerializerOptions());
        HttpRequestMessage httpRequestMessage = new(HttpMethod.Post, requestUri)
        {
            Content = new StringContent(json, Encoding.UTF8, Constants.vk.ApplicationJson)
        };

        TigerXResult<PlaceAlgoOrderResponseData> result = await SendTigerXHttp<PlaceAlgoOrderResponseData>(httpRequestMessage, queryParameters, cancellationToken);
        return result;
    }
    public async Task<TigerXResult<CancelOrderResponseData>> CancelOrderAsync(CancelOrderRequest request, CancellationToken cancellationToken = default)
    {
        Dictionary<string, string?> queryParameters = new();
        AddQueryParameter(queryParameters, Constants.vk.OrderId, request.OrderId);
        AddQueryParameter(queryParameters, Constants.vk.ClientOrderId, request.ClientOrderId);

        string requestUri = _serverUrl + Constants.vk.TigerXEndpointOrder;
        string json = JsonSerializer.Serialize(queryParameters.Where(x => x.Value != null).ToDictionary(x => x.Key, x => x.Value), new JsonSerializerOptions());
        HttpRequestMessage httpRequestMessage = new(HttpMethod.Delete, requestUri)
        {
            Content = new StringContent(json, Encoding.UTF8, Constants.vk.ApplicationJson)
        };

        TigerXResult<CancelOrderResponseData> result = await SendTigerXHttp<CancelOrderResponseData>(httpRequestMessage, queryParameters, cancellationToken);
        return result;
    }
    /// <summary>
    /// Fields are added in a fixed order; the body and the dictionary handed on carry the same
    /// keys.
    /// </summary>
    public async Task<TigerXResult<PlaceOrderResponseData>> PlaceOrderAsync(PlaceOrderRequest request, CancellationToken cancellationToken = default)
    {
        Dictionary<string, string?> queryParameters = new();
        AddQueryParameter(queryParameters, Constants.vk.ClientOrderId, request.ClientOrderId);
        AddQueryParameter(queryParameters, Constants.vk.Sym, request.Sym);
        AddQueryParameter(queryParameters, Constants.vk.Side, request.Side.ToWireName());
        AddQueryParameter(queryParameters, Constants.vk.OrderType, request.OrderType.ToWireName());
        AddQueryParameter(queryParameters, Constants.vk.TimeInForce, request.TimeInForce?.ToString());
        // Amounts here are turned into strings with the invariant culture before the call, so they
        // take the string overload and keep any trailing zeros the decimal overload would trim.
        AddQueryParameter(queryParameters, Constants.vk.OrderQty, request.OrderQty?.ToString(CultureInfo.InvariantCulture));
        AddQueryParameter(queryParameters, Constants.vk.LimitPrice, request.LimitPrice?.ToString(CultureInfo.InvariantCulture));
        AddQueryParameter(queryParameters, Constants.vk.QuoteOrderQty, request.QuoteOrderQty?.ToString(CultureInfo.InvariantCulture));
        AddQueryParameter(queryParameters, Constants.vk.ReduceOnly, request.ReduceOnly.HasValue ? (request.ReduceOnly.Value ? Constants.vk.True : Constants.vk.False) : null);
        AddQueryParameter(queryParameters, Constants.vk.PositionSide, request.PositionSide?.ToWireName());
        AddQueryParameter(queryParameters, Constants.vk.TpTriggerPrice, request.TpTriggerPrice?.ToString(CultureInfo.InvariantCulture));
        AddQueryParameter(queryParameters, Constants.vk.TpTriggerType, request.TpTriggerType?.ToWireName());
        AddQueryParameter(queryParameters, Constants.vk.TpPrice, request.TpPrice?.ToString(CultureInfo.InvariantCulture));
        AddQueryParameter(queryParameters, Constants.vk.SlTriggerPrice, request.SlTriggerPrice?.ToString(CultureInfo.InvariantCulture));
        AddQueryParameter(queryParameters, Constants.vk.SlTriggerType, request.SlTriggerType?.ToWireName());
        AddQueryParameter(queryParameters, Constants.vk.SlPrice, request.SlPrice?.ToString(CultureInfo.InvariantCulture));

        string requestUri = _serverUrl + Constants.vk.TigerXEndpointOrder;
        string json = JsonSerializer.Serialize(queryParameters.Where(x => x.Value != null).ToDictionary(x => x.Key, x => x.Value), new JsonSerializerOptions());
        HttpRequestMessage httpRequestMessage = new(HttpMethod.Post, requestUri)
        {
            Content = new StringContent(json, Encoding.UTF8, Constants.vk.ApplicationJson)
        };

        TigerXResult<PlaceOrderResponseData> result = await SendTigerXHttp<PlaceOrderResponseData>(httpRequestMessage, queryParameters, cancellationToken);
        return result;
    }

    public async Task<TigerXResult<List<PositionResponseData>>> GetPositionsAsync(GetPositionsRequest request, CancellationToken cancellationToken = default)
    {
        Dictionary<string, string?> queryParameters = new();
        AddQueryParameter(queryParameters, Constants.vk.Sym, request.Sym);
        // bool.ToString gives "True" or "False", so it is lower-cased to "true" or "false" for the
        // wire.
        AddQueryParameter(queryParameters, Constants.vk.ZeroFilter, request.ZeroFilter.HasValue ? request.ZeroFilter.Value.ToString().ToLowerInvariant() : null);

        UriBuilder builder = new(_serverUrl + Constants.vk.TigerXEndpointPositions)
        {
            Query = BuildQueryString(queryParameters)
        };
        HttpRequestMessage httpRequestMessage = new(HttpMethod.Get, builder.Uri);
        TigerXResult<List<PositionResponseData>> result = await SendTigerXHttp<List<PositionResponseData>>(httpRequestMessage, queryParameters, cancellationToken);
        return result;
    }
    public async Task<TigerXResult<GetOrdersResponseData>> GetOrdersAsync(GetOrdersRequest request, CancellationToken cancellationToken = default)
    {
        Dictionary<string, string?> queryParameters = new();
        AddQueryParameter(queryParameters, Constants.vk.Sym, request.Sym);
        // Exchange is added on every call, unlike the optional filters below it.
        AddQueryParameter(queryParameters, Constants.vk.Exchange, request.Exchange.ToString().ToUpperInvariant());
        AddQueryParameter(queryParameters, Constants.vk.BusinessType, request.BusinessType?.ToString().ToUpperInvariant());
        AddQueryParameter(queryParameters, Constants.vk.Begin, request.Begin?.ToString());
        AddQueryParameter(queryParameters, Constants.vk.End, request.End?.ToString());
        AddQueryParameter(queryParameters, Constants.vk.Page, request.Page?.ToString(CultureInfo.InvariantCulture));
        AddQueryParameter(queryParameters, Constants.vk.PageSize, request.PageSize?.ToString(CultureInfo.InvariantCulture));

        UriBuilder builder = new(_serverUrl + Constants.vk.TigerXEndpointOpenOrders)
        {
            Query = BuildQueryString(queryParameters)
        };
        HttpRequestMessage httpRequestMessage = new(HttpMethod.Get, builder.Uri);
        TigerXResult<GetOrdersResponseData> result = await SendTigerXHttp<GetOrdersResponseData>(httpRequestMessage, queryParameters, cancellationToken);
        return result;
    }

    public async Task<TigerXResult<GetLeverageResponseData>> GetLeverageAsync(GetLeverageRequest request, CancellationToken cancellationToken = default)
    {
        Dictionary<string, string?> queryParameters = new();
        AddQueryParameter(queryParameters, Constants.vk.Sym, request.Sym);

        UriBuilder builder = new(_serverUrl + Constants.vk.TigerXEndpointLeverage)
        {
            Query = BuildQueryString(queryParameters)
        };

        HttpRequestMessage httpRequestMessage = new(HttpMethod.Get, builder.Uri);
        TigerXResult<GetLeverageResponseData> result = await SendTigerXHttp<GetLeverageResponseData>(httpRequestMessage, queryParameters, cancellationToken);
        return result;
    }

    public async Task<TigerXResult<SetLeverageResponseData>> SetLeverageAsync(SetLeverageRequest request, CancellationToken cancellationToken = default)
    {
        Dictionary<string, string?> queryParameters = new();
        // Both values travel in the POST body; either one that is null is dropped.
        AddQueryParameter(queryParameters, Constants.vk.Leverage, request.Leverage);
        AddQueryParameter(queryParameters, Constants.vk.Sym, request.Sym);

        string requestUri = _serverUrl + Constants.vk.TigerXEndpointSetLeverage;
        string json = JsonSerializer.Serialize(queryParameters.Where(x => x.Value != null).ToDictionary(x => x.Key, x => x.Value), new JsonSerializerOptions());
        HttpRequestMessage httpRequestMessage = new(HttpMethod.Post, requestUri)
        {
            Content = new StringContent(json, Encoding.UTF8, Constants.vk.ApplicationJson)
        };
        TigerXResult<SetLeverageResponseData> result = await SendTigerXHttp<SetLeverageResponseData>(httpRequestMessage, queryParameters, cancellationToken);
        return result;
    }

    public async Task<TigerXResult<PortfolioAssetsResponseData>> GetPortfolioAssetsAsync(PortfolioAssetsRequest request, CancellationToken cancellationToken = default)
    {
        Dictionary<string, string?> queryParameters = new();
        // ExchangeType is always included; paging here uses PageNum rather than the Page key of
        // the order queries.
        AddQueryParameter(queryParameters, Constants.vk.ExchangeType, request.ExchangeType.ToString().ToUpper());
        AddQueryParameter(queryParameters, Constants.vk.PageNum, request.PageNum?.ToString(CultureInfo.InvariantCulture));
        AddQueryParameter(queryParameters, Constants.vk.PageSize, request.PageSize?.ToString(CultureInfo.InvariantCulture));

        UriBuilder builder = new(_serverUrl + Constants.vk.TigerXEndpointPortfolioAssets)
        {
            Query = BuildQueryString(queryParameters)
        };
        HttpRequestMessage httpRequestMessage = new(HttpMethod.Get, builder.Uri);
        TigerXResult<PortfolioAssetsResponseData> result = await SendTigerXHttp<PortfolioAssetsResponseData>(httpRequestMessage, queryParameters, cancellationToken);
        return result;
    }

    /// <summary>
    /// Returns Unix seconds adjusted by TimeOffsetS as an invariant string. The first call on an
    /// instance fetches server time under the lock. If that fetch returns null, the offset keeps
    /// its previous static value (initially 0) and the next call tries again.
    /// </summary>
    private async Task<string> GetTimeStampAsync(CancellationToken cancellationToken)
    {
        PFLock.PFLockReleaser semaphore = await _syncLock.LockAsync(cancellationToken);

        try
        {
            if (!_timeCorrected)
            {
                await CorrectTime(cancellationToken);
            }

            long timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + TimeOffsetS;
            return timestamp.ToString(CultureInfo.InvariantCulture);
        }
        finally
        {
            // Released in finally so an exception or cancellation during the server time fetch
            // does not leave later callers waiting.
            semaphore.Dispose();
        }
    }

    private async Task CorrectTime(CancellationToken cancellationToken)
    {
        GetServerTimeResponseData? serverTime = await GetServerTime(cancellationToken);
        if (serverTime != null)
        {
            // Calculate the difference between server time and local time
            long serverUnixTimeSeconds = serverTime.ServerTime / 1000;
            long localUnixTimeSeconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Request round-trip time is not subtracted, so the offset carries whatever latency
            // the time request had.
            TimeOffsetS = serverUnixTimeSeconds - localUnixTimeSeconds;
            _timeCorrected = true;
        }
    }

    private static void AddQueryParameter(IDictionary<string, string?> paramDict, string key, string? value)
    {
        // Null values are never stored, so absent optional fields reach neither the query string,
        // the body nor the dictionary passed on. A repeated key overwrites the earlier value.
        if (value == null) return;
        paramDict[key] = value;
    }

    // Nullable<decimal> overload — formats financial amounts in full invariant decimal,
    // never exponential ("0.001E+5"), trimmed of trailing zeros.
    private static void AddQueryParameter(IDictionary<string, string?> paramDict, string key, decimal? value)
    {
        // A null amount is skipped, matching the string overload.
        if (!value.HasValue)
            return;

        string formatted = value.Value.ToString(CultureInfo.InvariantCulture);
        // Trimming only when a '.' exists keeps integers intact: 100m stays "100", while 1.2500m
        // becomes "1.25" and 5.000m becomes "5." and then "5".
        if (formatted.Contains('.'))
            formatted = formatted.TrimEnd('0').TrimEnd('.');
        paramDict[key] = formatted;
    }

    private static string BuildQueryString(IDictionary<string, string?> parameters)
    {
        // ParseQueryString on an empty string returns a collection whose ToString URL-encodes
        // names and values and joins the pairs with '&'.
        NameValueCollection parameterCollection = System.Web.HttpUtility.ParseQueryString(string.Empty);

        foreach (KeyValuePair<string, string?> kvp in parameters)
        {
            // Entries come in dictionary insertion order; null values are skipped, so an empty or
            // all-null dictionary produces an empty string.
            if (kvp.Value != null)
            {
                parameterCollection[kvp.Key] = kvp.Value;
            }
        }
        return parameterCollection.ToString() ?? string.Empty;
    }

    /// <summary>
    /// Keys are sorted ordinally, so uppercase letters sort before lowercase. Non-null pairs are
    /// joined raw, without URL encoding, and then '&amp;' and the postfix are appended. Example:
    /// {sym:"BTC", leverage:"5"} with postfix "p" signs "leverage=5&amp;sym=BTC&amp;p". With no
    /// pairs the signed text is just the postfix.
    /// </summary>
    private static string GenerateHmacSha256(IDictionary<string, string?> parameters, string secret, string postfix)
    {
        SortedDictionary<string, string?> sortedDict = new(parameters, StringComparer.Ordinal);
        // The builder comes from a shared pool and goes back in finally even if hashing throws.
        StringBuilder signStringBuilder = StringBuilderPool.Rent();

        try
        {
            foreach (KeyValuePair<string, string?> kvp in sortedDict)
            {
                if (kvp.Value != null)
                {
                    if (signStringBuilder.Length > 0)
                    {
                        signStringBuilder.Append('&');
                    }
                    signStringBuilder.Append(kvp.Key).Append('=').Append(kvp.Value);
                }
            }

            if (signStringBuilder.Length > 0)
            {
                signStringBuilder.Append('&');
            }

            signStringBuilder.Append(postfix);

            using HMACSHA256 hmac = new(Encoding.UTF8.GetBytes(secret));
            // The UTF-8 key and message give a 32-byte hash, rendered as 64 lowercase hex
            // characters.
            return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(signStringBuilder.ToString()))).ToLowerInvariant();
        }
        finally
        {
            StringBuilderPool.Return(signStringBuilder);
        }
    }

    public void Dispose()
    {
        // Disposes only the HttpClient currently held in _httpClient.
        _httpClient?.Dispose();
    }
}
