using System.Net;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Binance;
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
    public async Task Snapshot_is_read_from_the_server_heatmap_route()
    {
        var handler = new RecordingHandler(HttpStatusCode.OK,
            """{"pair":"BTCUSDT","start":"2026-01-01T00:00:00Z","end":"2026-01-01T01:00:00Z","page_size":100,"records":[]}""");
        var service = new BinanceFuturesHeatmapService(new HttpClient(handler) { BaseAddress = new Uri("http://127.0.0.1:5080/bfhs/") });

        var result = await service.GetHeatmapSnapshotAsync(Params());

        Assert.True(result.IsT0, result.IsT1 ? result.AsT1 : null);
        Assert.Equal("BTCUSDT", result.AsT0.Pair);
        var uri = handler.Requests.Single().RequestUri!;
        Assert.Equal("/bfhs/api/Heatmap", uri.AbsolutePath);
        Assert.Contains("Pair=BTCUSDT", uri.Query);
        Assert.Contains("MinimalVolume=1235", uri.Query);
        Assert.DoesNotContain("AfterTime", uri.Query);
    }

    [Fact]
    public async Task Failures_come_back_as_messages_not_exceptions()
    {
        async Task<string> Fail(HttpStatusCode status, string body)
        {
            var service = new BinanceFuturesHeatmapService(new HttpClient(new RecordingHandler(status, body)) { BaseAddress = new Uri("http://127.0.0.1:5080/bfhs/") });
            var result = await service.GetHeatmapSnapshotAsync(Params());
            Assert.True(result.IsT1);
            return result.AsT1;
        }

        Assert.StartsWith("Network is unstable", await Fail(HttpStatusCode.Unauthorized, ""));
        Assert.StartsWith("Internal Server Error", await Fail(HttpStatusCode.BadGateway, ""));
        Assert.StartsWith("Unexpected error", await Fail(HttpStatusCode.OK, "null"));
    }
}
