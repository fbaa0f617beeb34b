/*
 * Requests one page of Gate futures order-book density aggregates and returns either the parsed
 * DensityList or a fixed error string. GetHeatmapSnapshotAsync assembles the query from
 * HeatmapSnapshotParams, sending the rounded minimal volume as agg_quantity, formats timestamps
 * through FormatTime, and maps status codes and exceptions to messages so the caller only inspects
 * the OneOf result.
 */
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Gate;

using System.Text;
using System.Text.Json;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Services;

public class GateFuturesHeatmapService : IHeatmapService
{
    #region fields

    private readonly HttpClient _httpClient;

    private const string InternalServerErrorMessage = "Internal Server Error, please try again later.";
    private const string NetworkUnstableMessage = "Network is unstable, please try again later.";
    private const string UnexpectedErrorMessage = "Unexpected error occurred, please try again later or contact our technical support.";

    #endregion

    #region constructors

    public GateFuturesHeatmapService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    #endregion

    #region props

    public MarketType ServiceMarket => MarketType.Futures;
    public CommonExchangeType ServiceExchange => CommonExchangeType.Gate;

    #endregion

    #region methods

    public async Task<OneOf.OneOf<DensityList, string>> GetHeatmapSnapshotAsync(HeatmapSnapshotParams p)
    {
        try
        {
            // The endpoint is joined to BaseAddress by plain string concatenation, so the base
            // address needs a trailing slash for the segment to sit under its path.
            var uriBuilder = new UriBuilder($"{_httpClient.BaseAddress}orderbook_density_aggs");

            var startStr = Uri.EscapeDataString(FormatTime(p.StartTime));
            var endStr = Uri.EscapeDataString(FormatTime(p.EndTime));

            var queryBuilder = new StringBuilder()
                .Append($"symbol={Uri.EscapeDataString(p.Pair)}")
                .Append($"&time_start={startStr}")
                .Append($"&time_end={endStr}")
                .Append($"&agg_quantity={Math.Round(p.MinimalVolume, 0)}")
                .Append($"&limit={p.PageSize}");

            // Paging cursor: sent only when both AfterTime and AfterPrice differ from their
            // defaults.
            if (p.AfterTime != DateTime.MinValue && p.AfterPrice != 0)
            {
                queryBuilder.Append($"&last_end_time={Uri.EscapeDataString(FormatTime(p.AfterTime))}");
                // FormattableString.Invariant formats the price with '.' as decimal separator
                // whatever the current culture.
                queryBuilder.Append(FormattableString.Invariant($"&last_price={p.AfterPrice}"));
            }

            uriBuilder.Query = queryBuilder.ToString();

            var response = await _httpClient.GetAsync(uriBuilder.Uri);

            var content = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                // Default serializer options match property names case-sensitively, and invalid
                // JSON throws into the general catch below.
                var heatmapData = JsonSerializer.Deserialize<DensityList>(content);
                return heatmapData == null ? "Unexpected error occurred, please try again later or contact our technical support." : heatmapData;
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                return "Network is unstable, please try again later.";
            else
                return "Internal Server Error, please try again later.";
        }
        catch (HttpRequestException)
        {
            return "Network is unstable, please try again later.";
        }
        catch (Exception)
        {
            return "Unexpected error occurred, please try again later or contact our technical support.";
        }
    }

    private static string FormatTime(DateTime time)
    {
        // ToUniversalTime treats unspecified-kind values as local before adding the literal Z.
        return time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff'Z'");
    }

    #endregion
}
