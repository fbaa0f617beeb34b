// Wilder's RSI: get_candles and read_price_rsi_snapshot (JalbeDexMcpToolHandlers.RsiSnapshotAndAutoLevelReads.cs)
// both compute it.
using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Tools;

public sealed partial class JalbeDexMcpToolHandlers
{
    /// <summary>
    /// Wilder's RSI on Close prices.
    /// </summary>
    private static double[] ComputeRsiSeries(IReadOnlyList<Kline> klines, int period)
    {
        int n = klines.Count;
        double[] rsi = new double[n];
        // With n <= period there is no full change window (period changes need period+1 closes),
        // so every bar is NaN and the caller reports "no RSI values". Example: period 14 and 14
        // bars gives 14 NaNs.
        if (n <= period)
        {
            for (int i = 0; i < n; i++) rsi[i] = double.NaN;
            return rsi;
        }
        double gainSum = 0, lossSum = 0;
        // The seed averages are simple means of the first period close-to-close changes, from
        // index 1 through period inclusive. Losses are summed as positive magnitudes.
        for (int i = 1; i <= period; i++)
        {
            double change = (double)(klines[i].Close - klines[i - 1].Close);
            if (change >= 0) gainSum += change;
            else lossSum -= change;
        }
        double avgGain = gainSum / period;
        double avgLoss = lossSum / period;
        // Bars 0..period stay NaN as warmup; bar 0 has no previous close, so the first RSI lands
        // on index period. Example: period 14 means indices 0..13 are NaN and index 14 holds the
        // first value.
        for (int i = 0; i <= period; i++) rsi[i] = double.NaN;
        rsi[period] = RsiValue(avgGain, avgLoss);
        for (int i = period + 1; i < n; i++)
        {
            double change = (double)(klines[i].Close - klines[i - 1].Close);
            double gain = change > 0 ? change : 0;
            double loss = change < 0 ? -change : 0;
            // Wilder smoothing: each new average keeps (period-1)/period of the old one. Example:
            // period 14, avgGain 2.0 and gain 4.0 give (2.0*13+4.0)/14 = 2.142857.
            avgGain = (avgGain * (period - 1) + gain) / period;
            avgLoss = (avgLoss * (period - 1) + loss) / period;
            rsi[i] = RsiValue(avgGain, avgLoss);
        }
        return rsi;
    }

    private static double RsiValue(double avgGain, double avgLoss)
    {
        // A zero average loss would divide by zero. A flat series (no gain, no loss) maps to the
        // neutral 50, and pure gains map to 100.
        if (avgLoss <= 0) return avgGain <= 0 ? 50.0 : 100.0;
        double rs = avgGain / avgLoss;
        // Standard RSI form. Example: avgGain 1.0 and avgLoss 0.5 give rs 2, so the result is 100
        // - 100/3 = 66.67.
        return 100.0 - 100.0 / (1.0 + rs);
    }
}
