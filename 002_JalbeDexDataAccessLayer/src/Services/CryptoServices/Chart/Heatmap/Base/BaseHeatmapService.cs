/*
 * Fetches one heatmap snapshot over HTTP and returns either the parsed DensityList or a fixed
 * user-facing message, so no exception leaves the method. Derived classes supply only the market
 * and exchange values. GetHeatmapSnapshotAsync builds a query from HeatmapSnapshotParams and sends
 * a GET to the client's base address plus api/Heatmap. It then maps the status code or any
 * exception to one of three messages.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Services;
using System.Net;
using System.Text;
using System.Text.Json;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Base;

public abstract class BaseHeatmapService : IHeatmapService
{
    private readonly HttpClient _httpClient;
    /// <summary>
    /// These texts form the string branch of the result, so callers never see the status code or
    /// the exception detail.
    /// </summary>
    private const string InternalServerError = "Internal Server Error, please try again later.";
    private const string NetworkProblem = "Network is unstable, please try again later.";
    private const string UnexpectedError = "Unexpected error occurred, please try again later or contact our technical support.";

    public abstract MarketType ServiceMarket { get; }

    public abstract CommonExchangeType ServiceExchange { get; }

    public BaseHeatmapService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<OneOf.OneOf<DensityList, string>> GetHeatmapSnapshotAsync(HeatmapSnapshotParams p)
    {
        try
        {
            // Build request
            var builder = new UriBuilder(_httpClient.BaseAddress?.ToString() + "api/Heatmap");
            // Times are escaped because the formatted offset contains characters that are reserved
            // in a query, e.g. ':' becomes '%3A' and '+' becomes '%2B'.
            var startTime = Uri.EscapeDataString(FormatTime(p.StartTime));
            var endTime = Uri.EscapeDataString(FormatTime(p.EndTime));

            var query = new StringBuilder();
            // MinimalVolume is rounded with Math.Round's default to-even rule, so 1500.5 is sent
            // as 1500 and 1501.5 as 1502.
            query.Append($"Pair={Uri.EscapeDataString(p.Pair)}")
                 .Append($"&StartTime={startTime}")
                 .Append($"&EndTime={endTime}")
                 .Append($"&MinimalVolume={Math.Round(p.MinimalVolume, 0)}")
                 .Append($"&PageSize={p.PageSize}");

            // AfterTime and AfterPrice are sent together or not at all: if either is still at its
            // default, both are left out.
            if (p.AfterTime != DateTime.MinValue && p.AfterPrice != 0)
            {
                query.Append($"&AfterTime={Uri.EscapeDataString(FormatTime(p.AfterTime))}")
                     .Append(FormattableString.Invariant($"&AfterPrice={p.AfterPrice}"));
            }

            builder.Query = query.ToString();

            // Send request
            var response = await _httpClient.GetAsync(builder.Uri);
            var responseBody = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                var res = JsonSerializer.Deserialize<DensityList>(responseBody);
                // A body that is literally null deserializes to null and is reported as
                // UnexpectedError. Malformed JSON throws and is caught below.
                return res != null ? res : UnexpectedError;
            }

            // A 401 gets the network message, and every other non-success status gets
            // InternalServerError.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                return NetworkProblem;
            }

            return InternalServerError;
        }
        catch (HttpRequestException)
        {
            // HttpClient connection failures map to NetworkProblem. A timeout's
            // TaskCanceledException, a JSON error or an invalid URI falls through to
            // UnexpectedError.
            return NetworkProblem;
        }
        catch (Exception)
        {
            return UnexpectedError;
        }
    }

    private static string FormatTime(DateTime time)
    {
        // ToUniversalTime treats Unspecified values as local before converting them. The zzz
        // specifier then appends a numeric offset.
        return time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:sszzz");
    }
}
