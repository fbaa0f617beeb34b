/*
 * Requests one page of Gate spot order-book density aggregates and returns either the parsed
 * DensityList or a fixed error string. Unlike the futures services, the query carries no volume
 * threshold, so MinimalVolume in the parameters is ignored. Timestamps pass through FormatTime,
 * and every failing status or exception becomes a message in the OneOf result rather than
 * propagating.
 */
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Gate;

using System.Net;
using System.Text;
using System.Text.Json;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Services;

public class GateSpotHeatmapService : IHeatmapService
{
    #region fields

    private readonly HttpClient _httpClient;

    private const string InternalServerErrorMessage = "Internal Server Error, please try again later.";
    private const string NetworkUnstableMessage = "Network is unstable, please try again later.";
    private const string UnexpectedErrorMessage = "Unexpected error occurred, please try again later or contact our technical support.";

    #endregion

    #region constructors

    public GateSpotHeatmapService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    #endregion

    #region props

    public MarketType ServiceMarket => MarketType.Spot;
    public CommonExchangeType ServiceExchange => CommonExchangeType.Gate;

    #endregion

    #region methods

    public async Task<OneOf.OneOf<DensityList, string>> GetHeatmapSnapshotAsync(HeatmapSnapshotParams p)
    {
        try
        {
            // BaseAddress must end with a slash, because the path segment is appended by string
            // concatenation.
            var uriBuilder = new UriBuilder($"{_httpClient.BaseAddress}orderbook_density_aggs");

            var startStr = Uri.EscapeDataString(FormatTime(p.StartTime));
            var endStr = Uri.EscapeDataString(FormatTime(p.EndTime));

            var queryBuilder = new StringBuilder()
                .Append($"symbol={Uri.EscapeDataString(p.Pair)}")
                .Append($"&time_start={startStr}")
                .Append($"&time_end={endStr}")
                .Append($"&limit={p.PageSize}");

            // The after-time and after-price pair is added only when neither is at its default.
            if (p.AfterTime != DateTime.MinValue && p.AfterPrice != 0)
            {
                queryBuilder.Append($"&last_end_time={Uri.EscapeDataString(FormatTime(p.AfterTime))}");
                // Invariant formatting prevents a comma decimal separator in the price.
                queryBuilder.Append(FormattableString.Invariant($"&last_price={p.AfterPrice}"));
            }

            uriBuilder.Query = queryBuilder.ToString();

            var response = await _httpClient.GetAsync(uriBuilder.Uri);

            // The body is read before the status check but used only on success.
            var content = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                var heatmapData = JsonSerializer.Deserialize<DensityList>(content);
                return heatmapData == null ? "Unexpected error occurred, please try again later or contact our technical support." : heatmapData;
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
                return "Network is unstable, please try again later.";
            else
                return "Internal Server Error, please try again later.";
        }
        catch (HttpRequestException)
        {
            // Catching this first keeps transport failures apart from the general handler below.
            return "Network is unstable, please try again later.";
        }
        catch (Exception)
        {
            // Reached by JSON parse errors and by client timeouts, which surface as
            // TaskCanceledException.
            return "Unexpected error occurred, please try again later or contact our technical support.";
        }
    }

    private static string FormatTime(DateTime time)
    {
        // Times are converted to UTC with three-digit milliseconds and a literal Z.
        return time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff'Z'");
    }

    #endregion
}
