// Stand-in for CryptoExchange.Net (not served here): the call results every exchange stand-in returns. A result carries
// either data or an Error; the web variant also carries the request/response facts the project copies (UpbitInfoSubService).
using System.Net;
using System.Net.Http;

namespace CryptoExchange.Net.Objects
{
    public enum ResultDataSource
    {
        Server,
        Cache
    }

    public class CallResult
    {
        public CallResult(Error? error)
        {
            Error = error;
        }

        public Error? Error { get; internal set; }
        public bool Success => Error == null;

        public override string ToString() => Success ? "Success" : $"Error: {Error}";
    }

    public class CallResult<T> : CallResult
    {
        public CallResult(T data) : base(null)
        {
            Data = data;
        }

        public CallResult(Error error) : base(error)
        {
            Data = default!;
        }

        public CallResult(T data, Error? error) : base(error)
        {
            Data = data;
        }

        public T Data { get; }
    }

    public class WebCallResult : CallResult
    {
        public WebCallResult(Error? error) : base(error)
        {
        }

        public WebCallResult(HttpStatusCode? code, Version? httpVersion, KeyValuePair<string, string[]>[]? responseHeaders, TimeSpan? responseTime,
            long? responseLength, string? originalData, int? requestId, string? requestUrl, string? requestBody, HttpMethod? requestMethod,
            KeyValuePair<string, string[]>[]? requestHeaders, ResultDataSource dataSource, Error? error) : base(error)
        {
            ResponseStatusCode = code;
            HttpVersion = httpVersion;
            ResponseHeaders = responseHeaders;
            ResponseTime = responseTime;
            ResponseLength = responseLength;
            OriginalData = originalData;
            RequestId = requestId;
            RequestUrl = requestUrl;
            RequestBody = requestBody;
            RequestMethod = requestMethod;
            RequestHeaders = requestHeaders;
            DataSource = dataSource;
        }

        public HttpStatusCode? ResponseStatusCode { get; }
        public Version? HttpVersion { get; }
        public KeyValuePair<string, string[]>[]? ResponseHeaders { get; }
        public TimeSpan? ResponseTime { get; }
        public long? ResponseLength { get; }
        public string? OriginalData { get; }
        public int? RequestId { get; }
        public string? RequestUrl { get; }
        public string? RequestBody { get; }
        public HttpMethod? RequestMethod { get; }
        public KeyValuePair<string, string[]>[]? RequestHeaders { get; }
        public ResultDataSource DataSource { get; }
    }

    public class WebCallResult<T> : WebCallResult
    {
        public WebCallResult(Error error) : base(error)
        {
            Data = default!;
        }

        public WebCallResult(HttpStatusCode? code, Version? httpVersion, KeyValuePair<string, string[]>[]? responseHeaders, TimeSpan? responseTime,
            long? responseLength, string? originalData, int? requestId, string? requestUrl, string? requestBody, HttpMethod? requestMethod,
            KeyValuePair<string, string[]>[]? requestHeaders, ResultDataSource dataSource, T data, Error? error)
            : base(code, httpVersion, responseHeaders, responseTime, responseLength, originalData, requestId, requestUrl, requestBody, requestMethod,
                requestHeaders, dataSource, error)
        {
            Data = data;
        }

        public T Data { get; }

        /// <summary>The same result without its data.</summary>
        public WebCallResult AsDataless() => new(ResponseStatusCode, HttpVersion, ResponseHeaders, ResponseTime, ResponseLength, OriginalData,
            RequestId, RequestUrl, RequestBody, RequestMethod, RequestHeaders, DataSource, Error);

        /// <summary>The same facts carrying other data (used by the stand-ins to map stand-in exchange data to library models).</summary>
        public WebCallResult<TOut> As<TOut>(TOut data) => new(ResponseStatusCode, HttpVersion, ResponseHeaders, ResponseTime, ResponseLength,
            OriginalData, RequestId, RequestUrl, RequestBody, RequestMethod, RequestHeaders, DataSource, data, Error);

        public static implicit operator CallResult<T>(WebCallResult<T> result) => new(result.Data, result.Error);
    }
}
