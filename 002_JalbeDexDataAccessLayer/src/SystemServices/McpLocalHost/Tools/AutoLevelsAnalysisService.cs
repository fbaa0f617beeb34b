using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Tools;

/// <summary>
/// Headless auto-levels of get_auto_levels: fresh klines of the pair from the chart pipeline, run through the same
/// <see cref="AutoLevelsCalculator"/> the chart's AutoLevels indicator uses.
/// </summary>
public sealed class AutoLevelsAnalysisService(IExchangeChartServiceFactory exchangeChartServiceFactory, AutoLevelsCalculator autoLevelsCalculator)
{
    public async Task<IReadOnlyList<AutoLevelDescriptor>> ComputeAutoLevelsAsync(
        CurrencyPair currencyPair,
        string interval,
        int klinesLimit,
        int minTouches,
        CancellationToken ct = default)
    {
        // The kline window is clamped to 200–1000 and at least one touch is required, as the tool describes.
        var limit = Math.Clamp(klinesLimit, 200, 1000);
        await using var chartService = await exchangeChartServiceFactory.CreateAsync(currencyPair, interval, ct).ConfigureAwait(false);
        var candles = await chartService.GetVolumedOhlcAsync(DateTimeOffset.UtcNow, limit, ct).ConfigureAwait(false);
        return autoLevelsCalculator.Compute(candles, Math.Max(1, minTouches), ct);
    }
}
