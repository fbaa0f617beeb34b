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
