/*
 * Fetches one page of heatmap density data for a Bitget futures pair over HTTP and returns either
 * the parsed DensityList or a fixed user-facing error message. GetHeatmapSnapshotAsync builds the
 * query from HeatmapSnapshotParams and formats every timestamp through GetISODate. It catches all
 * exceptions, so every outcome lands in one of the two OneOf branches.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Services;
using OneOf;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;


namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Bitget;


public class BitgetFuturesHeatmapService : IHeatmapService
{
    private readonly HttpClient httpClient;

    private const string internalHeatmapUrl = "heatmap";
    private const string isoFullDateTimeFormat = "o";

    private const string errInternalServerErrorText = "Internal Server Error, please try again later.";
    private const string errNetworkErrorDescription = "Network is unstable, please try again later.";
    private const string errUnknownText = "Unexpected error occurred, please try again later or contact our technical support.";

    public MarketType ServiceMarket => MarketType.Futures;
    public CommonExchangeType ServiceExchange => CommonExchangeType.Bitget;
    public BitgetFuturesHeatmapService(HttpClient httpClient)
    {
        this.httpClient = httpClient;
    }



    public async Task<OneOf<DensityList, string>> GetHeatmapSnapshotAsync(HeatmapSnapshotParams p)
    {
        try
        {
            // The base address and path are joined as plain strings, so BaseAddress must end with
            // a slash for heatmap to become its own path segment.
            UriBuilder uriBuilder = new UriBuilder(httpClient.BaseAddress + internalHeatmapUrl);
            string startTime = Uri.EscapeDataString(GetISODate(p.StartTime));
            string endTime = Uri.EscapeDataString(GetISODate(p.EndTime));
            // Math.Round rounds half to even, so a MinimalVolume of 1234.5 is sent as
            // liquidityMin=1234 and 1235.5 as 1236.
            StringBuilder query = new StringBuilder()
                .Append($"symbol={Uri.EscapeDataString(p.Pair)}")
                .Append($"&start={startTime}")
                .Append($"&end={endTime}")
                .Append($"&liquidityMin={Math.Round(p.MinimalVolume, 0)}")
                .Append($"&size={p.PageSize}");
            // The two after_ values are sent together or not at all. Invariant culture keeps a dot
            // as the decimal separator whatever the thread culture.
            if (p.AfterTime != DateTime.MinValue && p.AfterPrice != 0m)
            {
                query.Append($"&after_time={Uri.EscapeDataString(GetISODate(p.AfterTime))}");
                query.Append($"&after_price={p.AfterPrice.ToString(CultureInfo.InvariantCulture)}");
            }

            uriBuilder.Query = query.ToString();
            HttpResponseMessage response = await httpClient.GetAsync(uriBuilder.Uri);
            string json = await response.Content.ReadAsStringAsync();
            if (response.IsSuccessStatusCode)
            {
                // A body of JSON null yields a null result and the unknown-error text. Malformed
                // JSON throws and is caught below.
                var result = JsonSerializer.Deserialize<DensityList>(json);
                if (result == null)
                {
                    return errUnknownText;
                }
                else
                {
                    return result;
                }


            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                return errNetworkErrorDescription;
            }
            else
            {
                return errInternalServerErrorText;
            }
        }
        catch (HttpRequestException ex)
        {
            return errNetworkErrorDescription;
        }
        catch (Exception e)
        {
            // Also reached by timeouts, which HttpClient reports as TaskCanceledException rather
            // than HttpRequestException.
            return errUnknownText;
        }
    }

    /// <summary>
    /// The value is converted to UTC first, so the round-trip text ends in Z. A value of
    /// Unspecified kind is treated as local time.
    /// </summary>
    private static string GetISODate(DateTime time)
       => time.ToUniversalTime().ToString(isoFullDateTimeFormat);
}
