using System.Diagnostics;
using System.Net.Http.Headers;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.TigerX;

public sealed partial class TigerXApi
{
    /// <summary>
    /// Sends one request. With <paramref name="signedParameters"/> the request is signed: the key, the
    /// corrected timestamp and the HMAC of the parameters with the timestamp as postfix go in the
    /// apiKey, timestamp and sign headers (the names the websocket login gives the same three values).
    /// The body is read as the {code, message, data} envelope; Success is a 2xx answer with code 0, and
    /// a transport failure or a body that isn't the envelope comes back as a failed result.
    /// </summary>
    private async Task<TigerXResult<T>> SendTigerXHttp<T>(HttpRequestMessage httpRequestMessage, IDictionary<string, string?>? signedParameters, CancellationToken cancellationToken)
    {
        Stopwatch stopwatch = Stopwatch.StartNew();
        try
        {
            if (signedParameters != null)
            {
                string timestamp = await GetTimeStampAsync(cancellationToken);
                httpRequestMessage.Headers.Add("apiKey", _apiKey);
                httpRequestMessage.Headers.Add("timestamp", timestamp);
                httpRequestMessage.Headers.Add("sign", GenerateHmacSha256(signedParameters, _apiSecret, timestamp));
            }
            httpRequestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            using HttpResponseMessage response = await _httpClient.SendAsync(httpRequestMessage, cancellationToken);
            string body = await response.Content.ReadAsStringAsync(cancellationToken);

            TigerXResult<T>? result = null;
            try
            {
                result = body.Length > 0 ? JsonSerializer.Deserialize<TigerXResult<T>>(body, JsonSerializerOptions) : null;
            }
            catch (JsonException)
            {
            }

            result ??= new TigerXResult<T> { Code = (int)response.StatusCode, Message = body };
            result.Success = response.IsSuccessStatusCode && result.Code == 0;
            result.RequestDuration = stopwatch.Elapsed;
            return result;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogWarning(ex, "TigerX request {Uri} failed", httpRequestMessage.RequestUri);
            return new TigerXResult<T> { Code = -1, Message = ex.Message, RequestDuration = stopwatch.Elapsed };
        }
    }
}
