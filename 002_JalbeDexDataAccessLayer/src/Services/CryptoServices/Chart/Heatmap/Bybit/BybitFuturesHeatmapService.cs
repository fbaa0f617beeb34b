/*
 * Requests one page of Bybit futures order-book density aggregates over HTTP and returns either
 * the parsed DensityList or a user-facing error string. GetHeatmapSnapshotAsync builds the query
 * from HeatmapSnapshotParams, passes every timestamp through FormatTime, sends a GET to the
 * injected client's base address, and turns each failing status or exception into one of three
 * fixed messages instead of throwing.
 */
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Bybit;

using System.Text;
using System.Text.Json;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Services;

public class BybitFuturesHeatmapService : IHeatmapService
{
    #region fields

    private readonly HttpClient _httpClient;

    private const string InternalServerErrorMessage = "Internal Server Error, please try again later.";
    private const string NetworkUnstableMessage = "Network is unstable, please try again later.";
    private const string UnexpectedErrorMessage = "Unexpected error occurred, please try again later or contact our technical support.";

    #endregion

    #region constructors

    public BybitFuturesHeatmapService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    #endregion

    #region props

    public MarketType ServiceMarket => MarketType.Futures;
    public CommonExchangeType ServiceExchange => CommonExchangeType.Bybit;

    #endregion

    #region methods

    public async Task<OneOf.OneOf<DensityList, string>> GetHeatmapSnapshotAsync(HeatmapSnapshotParams p)
    {
        try
        {
            var uriBuilder = new UriBuilder($"{_httpClient.BaseAddress}orderbook_density_aggs");

            var startStr = Uri.EscapeDataString(FormatTime(p.StartTime));
            var endStr = Uri.EscapeDataString(FormatTime(p.EndTime));

            // Math.Round with no mode uses banker's rounding, so a MinimalVolume of 2.5 sends 2
            // and 3.5 sends 4.
            var queryBuilder = new StringBuilder()
                .Append($"symbol={Uri.EscapeDataString(p.Pair)}")
                .Append($"&time_start={startStr}")
                .Append($"&time_end={endStr}")
                .Append($"&trade_size_thr={Math.Round(p.MinimalVolume, 0)}")
                .Append($"&limit={p.PageSize}");

            // Both cursor values must be set to send the paging pair; if either is still at its
            // default, neither parameter is added.
            if (p.AfterTime != DateTime.MinValue && p.AfterPrice != 0)
            {
                queryBuilder.Append($"&last_end_time={Uri.EscapeDataString(FormatTime(p.AfterTime))}");
                // Invariant culture keeps the decimal point as '.', so 101.5 is never written as
                // 101,5 under a comma culture.
                queryBuilder.Append($"&last_price={p.AfterPrice.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            }

            uriBuilder.Query = queryBuilder.ToString();

            var response = await _httpClient.GetAsync(uriBuilder.Uri);

            var content = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                // Malformed JSON throws JsonException, which the general catch turns into the
                // unexpected-error message; a literal null body gives null and the same message.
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
            // This handler must stay before the general one, which would otherwise catch it too; a
            // client timeout raises TaskCanceledException and so ends in the unexpected-error
            // message.
            return "Network is unstable, please try again later.";
        }
        catch (Exception)
        {
            return "Unexpected error occurred, please try again later or contact our technical support.";
        }
    }

    private static string FormatTime(DateTime time)
    {
        // Local and unspecified-kind times are shifted to UTC first, so the literal Z suffix
        // holds; milliseconds keep three digits.
        return time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff'Z'");
    }

    #endregion
}
