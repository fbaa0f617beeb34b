/*
 * Fetches one page of OKX spot order-book density for a heatmap and returns either the parsed
 * DensityList or a user-facing message, catching every exception instead of throwing. It follows
 * the same request, status mapping and paging scheme as the futures service in this folder, except
 * that no minimum size filter is sent. The caller supplies the time and price where the next page
 * starts.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using OneOf;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Services;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Okx
{
    public class OkxSpotHeatmapService : IHeatmapService
    {
        // FIELDS
        private readonly HttpClient httpClient = default;

        #region CONSTANTS
        // MESSAGE
        const string c_interServerDisrupted = "Internal Server Error, please try again later.";
        const string c_networkIsUnstable = "Network is unstable, please try again later.";
        const string c_unexceptedError = "Unexpected error occurred, please try again later or contact our technical support.";
        #endregion

        // INITIALIZER
        public MarketType ServiceMarket => MarketType.Spot;
        public CommonExchangeType ServiceExchange => CommonExchangeType.OKX;


        // CONSTRUCTOR
        public OkxSpotHeatmapService(HttpClient httpClient)
        {
            this.httpClient = httpClient;
        }

        // PUBLIC METHODS
        public async Task<OneOf<DensityList, string>> GetHeatmapSnapshotAsync(HeatmapSnapshotParams p)
        {
            OneOf<DensityList, string> res = default;
            try
            {
                // The endpoint path is appended to the base address as raw text, so any separating
                // slash must already be present in one of the two parts.
                UriBuilder builder = new UriBuilder(httpClient.BaseAddress?.ToString() + ApiUrl.OKX_COMMON.URL);

                // Both bounds pass through ToOkxString before escaping, so local or unspecified
                // times are converted to UTC first.
                string formattedStartTime = Uri.EscapeDataString(ToOkxString(p.StartTime));
                string formattedEndTime = Uri.EscapeDataString(ToOkxString(p.EndTime));
                StringBuilder queryStringBuilder = new StringBuilder()
                    .Append($"{ApiUrl.OKX_COMMON.PAIR}={Uri.EscapeDataString(p.Pair)}").Append($"&begin={formattedStartTime}").Append($"&end={formattedEndTime}")
                    .Append($"&limit={p.PageSize}");
                // Both a time and a non-zero price are needed to page; with AfterPrice 0 the
                // request falls back to the first page even when AfterTime is set.
                if(p.AfterTime != DateTime.MinValue && p.AfterPrice != 0)
                {
                    queryStringBuilder.Append($"&after={Uri.EscapeDataString(ToOkxString(p.AfterTime))}"); // next page start time
                    // Invariant formatting keeps the dot separator, so 1234.5 is never sent as
                    // 1234,5 under a comma culture.
                    queryStringBuilder.Append(FormattableString.Invariant($"&backpx={p.AfterPrice}")); // next page start price
                }
                builder.Query = queryStringBuilder.ToString();

                HttpResponseMessage response = await httpClient.GetAsync(builder.Uri);
                string json = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    // Malformed JSON throws JsonException into the general catch; only a literal
                    // null body reaches the null check.
                    DensityList? densityList = JsonSerializer.Deserialize<DensityList>(json);
                    if (densityList is null)
                    {
                        res = c_unexceptedError;
                    }
                    else
                    {
                        res = densityList;
                    }
                }
                else if (response.StatusCode is HttpStatusCode.Unauthorized)
                {
                    // A 401 gets the network message; every other non-success status gets the
                    // server-error message.
                    res = c_networkIsUnstable;
                }
                else
                {
                    res = c_interServerDisrupted;
                }
            }
            catch (HttpRequestException)
            {
                res = c_networkIsUnstable;
            }
            catch (Exception)
            {
                // Timeouts, which HttpClient raises as TaskCanceledException, and deserialization
                // errors both end here.
                res = c_unexceptedError;
            }
            return res;

            // ========================
            // LOCAL
            // ========================
            static string ToOkxString(DateTime dt)
            {
                // Utc values pass through unchanged; Local and Unspecified values are converted
                // from the machine's time zone.
                return dt.ToUniversalTime().ToString(ApiUrl.OKX_COMMON.TIME_FORMAT);
            }
        }
    }
}
