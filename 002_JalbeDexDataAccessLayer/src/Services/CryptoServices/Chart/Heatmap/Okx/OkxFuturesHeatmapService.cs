/*
 * Fetches one page of OKX futures order-book density for a heatmap and returns either the parsed
 * DensityList or a user-facing message, catching every exception instead of throwing. The query is
 * built from the snapshot parameters, sent as a single GET on the injected client, and status
 * codes and exceptions are mapped onto three fixed messages. The caller drives paging by passing
 * the time and price where the next page starts.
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
    public class OkxFuturesHeatmapService : IHeatmapService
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
        public MarketType ServiceMarket => MarketType.Futures;
        public CommonExchangeType ServiceExchange => CommonExchangeType.OKX;


        // CONSTRUCTOR
        public OkxFuturesHeatmapService(HttpClient httpClient)
        {
            this.httpClient = httpClient;
        }

        // PUBLIC METHODS
        public async Task<OneOf<DensityList, string>> GetHeatmapSnapshotAsync(HeatmapSnapshotParams p)
        {
            OneOf<DensityList, string> res = default;
            try
            {
                // The endpoint path is joined to the base address by plain string concatenation,
                // so any separating slash must already be in one of the two parts.
                UriBuilder builder = new UriBuilder(httpClient.BaseAddress?.ToString() + ApiUrl.OKX_COMMON.URL);

                // Both bounds pass through ToOkxString before escaping, so local or unspecified
                // times are shifted to UTC first.
                string formattedStartTime = Uri.EscapeDataString(ToOkxString(p.StartTime));
                string formattedEndTime = Uri.EscapeDataString(ToOkxString(p.EndTime));
                // minSz uses the default midpoint-to-even rounding, so a minimal volume of 2.5 is
                // sent as 2 and 3.5 as 4.
                StringBuilder queryStringBuilder = new StringBuilder()
                    .Append($"{ApiUrl.OKX_COMMON.PAIR}={Uri.EscapeDataString(p.Pair)}").Append($"&begin={formattedStartTime}").Append($"&end={formattedEndTime}")
                    .Append($"&minSz={Math.Round(p.MinimalVolume, 0)}").Append($"&limit={p.PageSize}");;
                // Paging parameters are added only when both a time and a non-zero price are
                // given; with AfterTime set but AfterPrice 0, the first page is requested again.
                if(p.AfterTime != DateTime.MinValue && p.AfterPrice != 0)
                {
                    queryStringBuilder.Append($"&after={Uri.EscapeDataString(ToOkxString(p.AfterTime))}"); // next page start time
                    // Invariant formatting keeps the dot separator, so a price of 1234.5 is never
                    // sent as 1234,5 under a comma culture.
                    queryStringBuilder.Append(FormattableString.Invariant($"&backpx={p.AfterPrice}")); // next page start price
                }
                builder.Query = queryStringBuilder.ToString();

                HttpResponseMessage response = await httpClient.GetAsync(builder.Uri);
                string json = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    // Malformed JSON throws JsonException and ends in the general catch; only a
                    // literal null body reaches this check.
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
                    // A 401 gets the network message, while every other non-success status gets
                    // the server-error message.
                    res = c_networkIsUnstable;
                }
                else
                {
                    res = c_interServerDisrupted;
                }
            }
            catch (HttpRequestException)
            {
                // Connection failures land here; this catch has to stay ahead of the general one
                // below.
                res = c_networkIsUnstable;
            }
            catch (Exception)
            {
                res = c_unexceptedError;
            }
            return res;

            // ========================
            // LOCAL
            // ========================
            static string ToOkxString(DateTime dt)
            {
                // Utc values pass through unchanged, while Local and Unspecified values are
                // converted from the machine's time zone.
                return dt.ToUniversalTime().ToString(ApiUrl.OKX_COMMON.TIME_FORMAT);
            }
        }
    }
}
