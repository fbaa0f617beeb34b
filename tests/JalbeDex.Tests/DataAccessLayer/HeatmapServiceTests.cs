using System.Globalization;
using System.Net;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Aster;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Binance;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Bybit;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Gate;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Okx;
using Xunit;

namespace JalbeDex.Tests.DataAccessLayer;

public class HeatmapServiceTests
{
    private static HeatmapSnapshotParams Params() => new()
    {
        Pair = "BTCUSDT",
        StartTime = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc),
        EndTime = new DateTime(2026, 1, 1, 1, 0, 0, DateTimeKind.Utc),
        MinimalVolume = 1234.6m,
        PageSize = 100
    };

    [Fact]
    public async Task Failures_come_back_as_messages_not_exceptions()
    {
        // Each failure gets its own service over a handler answering with the given status and
        // body. The service must return a message (T1), never throw.
        async Task<string> Fail(HttpStatusCode status, string body)
        {
            var service = new BinanceFuturesHeatmapService(new HttpClient(new RecordingHandler(status, body)) { BaseAddress = new Uri("http://127.0.0.1:5080/bfhs/") });
            var result = await service.GetHeatmapSnapshotAsync(Params());
            Assert.True(result.IsT1);
            return result.AsT1;
        }

        // 401 maps to "Network is unstable" and 502 to "Internal Server Error". A 200 whose body
        // is "null" maps to "Unexpected error".
        Assert.StartsWith("Network is unstable", await Fail(HttpStatusCode.Unauthorized, ""));
        Assert.StartsWith("Internal Server Error", await Fail(HttpStatusCode.BadGateway, ""));
        Assert.StartsWith("Unexpected error", await Fail(HttpStatusCode.OK, "null"));
    }

    [Fact]
    public async Task The_next_page_cursor_price_is_sent_with_a_decimal_point_under_a_comma_culture()
    {
        var culture = CultureInfo.CurrentCulture;
        // Under de-DE, 87654.25 formats as "87654,25". The query must still carry a decimal point,
        // whatever the current culture.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
        try
        {
            Func<HttpClient, IHeatmapService>[] services =
            [
                c => new BinanceFuturesHeatmapService(c), c => new BinanceSpotHeatmapService(c), c => new AsterFuturesHeatmapService(c),
                c => new BybitFuturesHeatmapService(c), c => new GateFuturesHeatmapService(c), c => new GateSpotHeatmapService(c),
                c => new OkxFuturesHeatmapService(c), c => new OkxSpotHeatmapService(c)
            ];
            foreach (var create in services)
            {
                // A "null" body fails the parse, but the request has already been sent, and only
                // its query is checked.
                var handler = new RecordingHandler(HttpStatusCode.OK, "null");
                var p = Params();
                p.AfterTime = p.StartTime.AddMinutes(5);
                p.AfterPrice = 87654.25m;
                await create(new HttpClient(handler) { BaseAddress = new Uri("http://127.0.0.1:5080/hs/") }).GetHeatmapSnapshotAsync(p);

                // Only the value is matched, not the parameter name, so each service may name its
                // cursor parameter its own way.
                Assert.Contains("=87654.25", handler.Requests.Single().RequestUri!.Query);
            }
        }
        finally
        {
            // Restored even when an assertion throws, so later tests on this thread keep their
            // culture.
            CultureInfo.CurrentCulture = culture;
        }
    }
}
