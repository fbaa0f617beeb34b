/*
 * Retrieves one page of heatmap density data for a Bybit spot pair from an HTTP endpoint and
 * returns either the parsed DensityList or a fixed error message. GetHeatmapSnapshotAsync builds
 * the query from HeatmapSnapshotParams and formats times through GetISODate. It converts
 * non-success statuses and caught exceptions into message strings, so callers branch on the OneOf
 * rather than catching.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Services;
using OneOf;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;


namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Bybit;


public class BybitSpotHeatmapService : IHeatmapService
{
    private readonly HttpClient httpClient;

    private const string internalHeatmapUrl = "heatmap";
    private const string isoFullDateTimeFormat = "o";

    private const string errInternalServerErrorText = "Internal Server Error, please try again later.";
    private const string errNetworkErrorDescription = "Network is unstable, please try again later.";
    private const string errUnknownText = "Unexpected error occurred, please try again later or contact our technical support.";

    /// <summary>
    /// These two properties identify the market and exchange this IHeatmapService implementation
    /// serves.
    /// </summary>
    public MarketType ServiceMarket => MarketType.Spot;
    public CommonExchangeType ServiceExchange => CommonExchangeType.Bybit;
    public BybitSpotHeatmapService(HttpClient httpClient)
    {
        this.httpClient = httpClient;
    }



    public async Task<OneOf<DensityList, string>> GetHeatmapSnapshotAsync(HeatmapSnapshotParams p)
    {
        try
        {
            // Concatenation needs a trailing slash on BaseAddress, otherwise heatmap is glued onto
            // its last segment.
            UriBuilder uriBuilder = new UriBuilder(httpClient.BaseAddress + internalHeatmapUrl);
            string startTime = Uri.EscapeDataString(GetISODate(p.StartTime));
            string endTime = Uri.EscapeDataString(GetISODate(p.EndTime));
            StringBuilder query = new StringBuilder()
                .Append($"symbol={Uri.EscapeDataString(p.Pair)}")
                .Append($"&start={startTime}")
                .Append($"&end={endTime}")
                .Append($"&size={p.PageSize}");
            // Both after_ values must be set for either to be sent. The price uses invariant
            // culture so 0.5 never becomes 0,5.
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
                // A literal null body gives a null result and the unknown-error text. A
                // JsonException from bad input is caught below.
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
            // Covers parse failures and request timeouts, whose TaskCanceledException is not an
            // HttpRequestException.
            return errUnknownText;
        }
    }

    /// <summary>
    /// The round-trip "o" pattern on a UTC value yields seven fractional-second digits and a
    /// trailing Z.
    /// </summary>
    private static string GetISODate(DateTime time)
       => time.ToUniversalTime().ToString(isoFullDateTimeFormat);
}
