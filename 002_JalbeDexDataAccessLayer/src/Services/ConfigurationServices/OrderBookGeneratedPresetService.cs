/*
 * Derives per-currency-pair generated preset values from recent candle turnover and a one-shot
 * order-book analysis. GetPresetModel returns the configured preset at once, and the first request
 * for a pair's generated preset registers it and starts a background recalculation. Configuration
 * change events either re-round the values already computed or recalculate every registered
 * preset. Each recalculation writes the Cached* fields, and UpdateBaseValues derives the Base*
 * fields from them. Recalculations of the same preset are serialized through a per-preset
 * semaphore.
 */
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Preset;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;
using System.Collections.Concurrent;
using System.ComponentModel;

namespace JalbeDex.DataAccessLayer.Services.ConfigurationServices;

public class OrderBookGeneratedPresetService
{
    private readonly IExchangeChartServiceFactory _chartServiceFactory;
    private readonly OrderBookOneShotAnalyzer _orderBookAnalyzer;
    private readonly AppConfiguration _appConfiguration;

    /// <summary>
    /// Entries are only ever added here. Handlers iterate a ToList snapshot, so registrations made
    /// during a loop do not disturb it.
    /// </summary>
    private readonly ConcurrentBag<(CurrencyPair CurrencyPair, OrderBookGeneratedPreset GeneratedPreset)> _trackedPresets = [];

    /// <summary>
    /// Holds one single-slot semaphore per preset, created lazily by GetOrAdd on the first
    /// recalculation of that preset.
    /// </summary>
    private readonly ConcurrentDictionary<OrderBookGeneratedPreset, SemaphoreSlim> _recalculationGates = new();

    public OrderBookGeneratedPresetService(
        IExchangeChartServiceFactory exchangeChartServiceFactory,
        AppConfiguration appConfiguration,
        OrderBookOneShotAnalyzer orderBookAnalyzer)
    {
        _chartServiceFactory = exchangeChartServiceFactory;
        _appConfiguration = appConfiguration;
        _orderBookAnalyzer = orderBookAnalyzer;

        appConfiguration.OrderBookGenericConfiguration.GeneratedPresetFieldChanged += OnGeneratedPresetFieldChanged;
        appConfiguration.OrderBookGenericConfiguration.PropertyChanged += OnOrderBookGenericConfigurationPropertyChanged;
    }

    private void OnOrderBookGenericConfigurationPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Rounding settings only change how Cached values map to Base values, so re-deriving them
        // needs no new candle data.
        if (e.PropertyName == nameof(OrderBookGenericConfiguration.UseBaseValueChangeStepRounding) ||
            e.PropertyName == nameof(OrderBookGenericConfiguration.BaseValueChangeStep))
        {
            foreach (var (_, generatedPreset) in _trackedPresets.ToList())
                UpdateBaseValues(generatedPreset);
        }

        // These settings change the inputs of the calculation itself, so every preset is
        // recomputed on a pool thread without blocking the event raiser.
        if (e.PropertyName == nameof(OrderBookGenericConfiguration.EnableAutomaticCalculation) ||
            e.PropertyName == nameof(OrderBookGenericConfiguration.KlinesLimit))
        {
            _ = Task.Run(RefreshAll);
        }
    }

    private void OnGeneratedPresetFieldChanged(object? sender, EventArgs e) => _ = Task.Run(RecalculateAll);

    public OrderBookPresetConfigurationModel GetPresetModel(CurrencyPair currencyPair, Guid? guid = null)
    {
        var configuredPreset = _appConfiguration.OrderBookPresetsConfiguration.GetOrCreatePreset(currencyPair, guid);
        var generatedPreset = _appConfiguration.OrderBookPresetsConfiguration.GetOrCreateGeneratedPreset(currencyPair.ToCurrencyPairKey);

        // Not awaited: the caller gets the configured preset immediately and the generated values
        // fill in later.
        _ = EnsureInitializedAsync(currencyPair, generatedPreset);
        return configuredPreset;
    }

    private async Task EnsureInitializedAsync(CurrencyPair currencyPair, OrderBookGeneratedPreset generatedPreset)
    {

        // Locking the preset makes the check-and-set atomic, so concurrent callers for one preset
        // register and start it only once.
        lock (generatedPreset)
        {
            if (generatedPreset.IsInitialized) return;
            generatedPreset.IsInitialized = true;
            _trackedPresets.Add((currencyPair, generatedPreset));
        }

        await Task.Run(() => RecalculatePresetSerializedAsync(currencyPair, generatedPreset));
    }

    private async Task RecalculatePresetSerializedAsync(CurrencyPair currencyPair, OrderBookGeneratedPreset generatedPreset)
    {
        var gate = _recalculationGates.GetOrAdd(generatedPreset, _ => new SemaphoreSlim(1, 1));
        // With a count of one, a second request waits here instead of being dropped, so a burst of
        // events runs each recalculation in turn.
        await gate.WaitAsync();
        try
        {
            await RecalculatePresetAsync(currencyPair, generatedPreset);
        }
        finally
        {
            // Releasing in finally keeps a failed fetch or analysis from leaving the gate held and
            // blocking later recalculations.
            gate.Release();
        }
    }

    private async Task RecalculatePresetAsync(CurrencyPair currencyPair, OrderBookGeneratedPreset generatedPreset)
    {
        generatedPreset.CurrencyPair = currencyPair;
        var generic = _appConfiguration.OrderBookGenericConfiguration;
        var isAutomatic = generic.EnableAutomaticCalculation;

        // The mode picks both the exchange and the candle count; automatic mode ignores
        // KlinesLimit.
        var exchangeType = isAutomatic ? WellKnownChartExchangeType.BybitLinear : WellKnownChartExchangeType.MexcLinear;
        var limit = isAutomatic ? 240 : generic.KlinesLimit;

        await using var chartService = await _chartServiceFactory.CreateAsync(currencyPair, exchangeType);
        var candles = await chartService.GetKlinesAsync(DateTime.UtcNow, limit);

        // A null or empty result leaves all previously cached and base values untouched.
        if (candles is not { Count: > 0 })
            return;

        generatedPreset.LastPrice = candles[^1].Close;

        // Turnover per candle is volume times close, with non-positive values dropped. The list
        // can be empty even when candles exist, and then the Calculate helpers fall back to 1.00.
        List<decimal> activityValues = [.. candles.Select(k => k.Volume * k.Close).Where(x => x > 0)];

        if (!isAutomatic)
        {
            // A copy is passed because CalculateMedian sorts its argument in place.
            var medianActivity = CalculateMedian([.. activityValues]);

            var averageActivity = CalculateAverage(activityValues);

            var maxActivity = CalculateMax(activityValues);

            if (generic.UseDepthForCalculation)
            {
                var liveSpreadPct = await _orderBookAnalyzer.AnalyzeOnceAsync(currencyPair, 100);

                var logActivityStdPct = GetLogActivityStdPct(activityValues);

                // With a variation of 0 this gives 1; with 0.5 it gives 1 - tanh(0.5) ≈ 0.538.
                var stabilityCoef = Smooth((decimal) (1.0 - Math.Tanh(logActivityStdPct)));

                var depthOverAverage = Ratio(liveSpreadPct, averageActivity, Step);

                var depthOverMedian = Ratio(liveSpreadPct, medianActivity, Step);

                var depthOverMax = Ratio(liveSpreadPct, maxActivity, Step);

                // The logistic overload maps a weighted log sum into (0,1). If all three ratios
                // are 1, every log is 0 and the result is 0.5. The 1e-12 keeps Log finite when
                // Ratio returns 0.
                var depthImportanceCoef = SmoothCoef((Math.Log((double) depthOverAverage + 1e-12) * 0.5
                    + Math.Log((double) depthOverMedian + 1e-12) * 0.9
                    + Math.Log((double) depthOverMax + 1e-12) * 1.7) * 2.7);

                // This is the average of the last three turnovers at most; the earlier median was
                // taken on a copy, so the list keeps candle order and these are the latest values.
                var recentCount = Math.Min(3, activityValues.Count);
                var recentAverage = recentCount > 0 ? activityValues.TakeLast(recentCount).Average() : 0;

                // This sorts activityValues in place, but only after TakeLast has already read the
                // latest values.
                var recentMedian = CalculateMedian(activityValues);

                // A recent-to-median ratio of 2 gives (2-1)/2 = 0.5; any ratio at or below 1
                // clamps to 0.
                var recentTrendCoef = Smooth(
                    (Ratio(recentAverage, recentMedian, Step) - 1.0m) / 2.0m);

                var uncertainActivityFactor = Smooth(0.6m * (decimal) depthImportanceCoef
                    + 0.3m * (1m - stabilityCoef)
                    + 0.1m * recentTrendCoef);

                // Progress maps ratios from 0.5 to 2.0 onto 0..1 before the cubic ease. A ratio of
                // 1.25 gives 0.5, which stays 0.5.
                var medianProgress = SmoothCoef(Progress(depthOverMedian, 0.5m, 2.0m));

                var averageProgress = SmoothCoef(Progress(depthOverAverage, 0.5m, 2.0m));

                var maxProgress = SmoothCoef(Progress(depthOverMax, 0.5m, 2.0m));

                var medianConfidence = Smooth(uncertainActivityFactor * MappedCoef(0.85m, 0.90m, medianProgress));

                var averageConfidence = Smooth(uncertainActivityFactor * MappedCoef(1.3m, 0.95m, averageProgress));

                var maxConfidence = Smooth(uncertainActivityFactor * MappedCoef(2.0m, 1.00m, maxProgress));

                // Confidence 0 keeps the historical value and 1 replaces it with liveSpreadPct.
                // For example, 100 and 200 at 0.25 give 125.
                medianActivity = MappedCoef(medianActivity, liveSpreadPct, medianConfidence);

                averageActivity = MappedCoef(averageActivity, liveSpreadPct, averageConfidence);

                maxActivity = MappedCoef(maxActivity, liveSpreadPct, maxConfidence);
            }

            medianActivity = PreciseRound(medianActivity);
            averageActivity = PreciseRound(averageActivity);
            maxActivity = PreciseRound(maxActivity);

            generatedPreset.CachedBaseMedianValue = medianActivity;
            generatedPreset.CachedBaseAverageValue = averageActivity;
            generatedPreset.CachedBaseMaxValue = maxActivity;
            // The unrounded values are cached first so a later rounding-setting change can
            // re-derive Base values without refetching.
            UpdateBaseValues(generatedPreset);
        }
        else
        {
            var maxActivity = CalculateMax(activityValues);
            var liveSpreadPct = await _orderBookAnalyzer.AnalyzeOnceAsync(currencyPair, 100);
            var logActivityStdPct = GetLogActivityStdPct(activityValues);
            // 1 - tanh would be the stability measure here, but the offset 1.45 keeps the clamped
            // coefficient at 1 until the variation exceeds about 0.485.
            var trendCoef = Smooth((decimal) (1.45 - Math.Tanh(logActivityStdPct)));
            var recentCount = Math.Min(3, activityValues.Count);
            var recentAverage = recentCount > 0 ? activityValues.TakeLast(recentCount).Average() : 0;
            var median = CalculateMedian(activityValues);
            var expectedImbalance = Smooth((Ratio(recentAverage, median, Step) - 1.0m) / 3.0m);
            var expectedImbalanceScale = 0.7m * trendCoef + 0.3m * expectedImbalance;
            // The scale lies in [0,1], so expectedActivity falls between maxActivity and 1.5 times
            // it.
            var expectedActivity = maxActivity * (1 + 0.5m * expectedImbalanceScale);
            var conf = SmoothCoef(Progress(Ratio(liveSpreadPct, maxActivity, Step), 0.5m, 2.0m));
            // Here min exceeds max, so the mapping falls from 2.4 to 0.95. After clamping it stays
            // 1 unless conf is above about 0.966, and then generatedActivity equals liveSpreadPct.
            var imbalanceConf = Smooth(MappedCoef(2.4m, 0.95m, conf));
            var generatedActivity = MappedCoef(maxActivity, liveSpreadPct, imbalanceConf);

            maxActivity = 0.6m * expectedActivity + 0.4m * generatedActivity;

            maxActivity = PreciseRound(maxActivity);
            // Automatic mode produces a single figure and stores it in all three fields.
            generatedPreset.CachedBaseMedianValue = maxActivity;
            generatedPreset.CachedBaseAverageValue = maxActivity;
            generatedPreset.CachedBaseMaxValue = maxActivity;
            UpdateBaseValues(generatedPreset);
        }
    }
    private void UpdateBaseValues(OrderBookGeneratedPreset generatedPreset)
    {
        var uc = _appConfiguration.OrderBookGenericConfiguration;

        if (uc.UseBaseValueChangeStepRounding)
        {
            var baseStep = uc.BaseValueChangeStep;

            generatedPreset.BaseMedianValue =
                RoundToBaseValueStep(generatedPreset.CachedBaseMedianValue, baseStep);

            generatedPreset.BaseMaxValue =
                RoundToBaseValueStep(generatedPreset.CachedBaseMaxValue, baseStep);

            generatedPreset.BaseAverageValue =
                RoundToBaseValueStep(generatedPreset.CachedBaseAverageValue, baseStep);
        }
        else
        {
            generatedPreset.BaseMedianValue = generatedPreset.CachedBaseMedianValue;
            generatedPreset.BaseMaxValue = generatedPreset.CachedBaseMaxValue;
            generatedPreset.BaseAverageValue = generatedPreset.CachedBaseAverageValue;
        }
    }

    private static decimal RoundToBaseValueStep(decimal value, decimal baseStep)
    {
        // The value is rounded to the nearest multiple of baseStep, with ties away from zero. For
        // example, 12.5 with step 5 gives 15, and 2 with step 5 rounds to 0 and is lifted to 5.
        // Decimal division throws if baseStep is zero.
        var rounded = Math.Round(value / baseStep, MidpointRounding.AwayFromZero) * baseStep;

        return rounded < baseStep ? baseStep : rounded;
    }

    private static decimal CalculateMedian(List<decimal> values)
    {
        // An empty list yields 1.00 instead of throwing. For an even count such as 1, 2, 4, 8 the
        // result is (2+4)/2 = 3.
        if (values.Count == 0) return 1.00m;
        values.Sort();
        var mid = values.Count / 2;
        if (values.Count % 2 == 1)
            return values[mid];
        return (values[mid - 1] + values[mid]) / 2.00m;
    }

    private static decimal CalculateAverage(List<decimal> values)
    {
        // Enumerable.Average throws on an empty sequence, so empty input returns 1.00 instead.
        if (values.Count == 0) return 1.00m;
        return values.Average();
    }

    private static decimal CalculateMax(List<decimal> values)
    {
        if (values.Count == 0) return 1.00m;

        var max = values.Max();
        return max;
    }

    /// <summary>
    /// Used as the near-zero threshold and the denominator offset in Ratio.
    /// </summary>
    private const decimal Step = 0.00000001m;

    private void RecalculateAll()
    {
        // Each recalculation is started without awaiting. Calls for one preset queue on its gate,
        // while different presets run concurrently.
        foreach (var (currencyPair, presetModel) in _trackedPresets.ToList())
            _ = RecalculatePresetSerializedAsync(currencyPair, presetModel);
    }
    private void RefreshAll()
    {
        // This is the same loop as RecalculateAll, reached from mode and kline-limit changes.
        foreach (var (currencyPair, generatedPreset) in _trackedPresets.ToList())
            _ = RecalculatePresetSerializedAsync(currencyPair, generatedPreset);
    }
    /// <summary>
    /// Clamps the value to [0,1].
    /// </summary>
    private static decimal Smooth(decimal value) => value < 0.0m ? 0.0m : value > 1.0m ? 1.0m : value;

    private static decimal MappedCoef(decimal min, decimal max, decimal coef) =>
        min + (max - min) * Smooth(coef);

    /// <summary>
    /// Returns 0 when b is within epsilon of zero. Otherwise it divides by b+epsilon, so 1/0.5
    /// gives slightly under 2.
    /// </summary>
    private static decimal Ratio(decimal a, decimal b, decimal epsilon) =>
        (b > -epsilon && b < epsilon) ? 0.0m : a / (b + epsilon);

    /// <summary>
    /// A degenerate range gives 0, so the division cannot hit zero.
    /// </summary>
    private static decimal Progress(decimal value, decimal min, decimal max) =>
        max <= min ? 0.0m : Smooth((value - min) / (max - min));

    private static decimal SmoothCoef(decimal t)
    {
        t = Smooth(t);
        // Computes the smoothstep curve 3t²−2t³, which keeps 0, 0.5 and 1 fixed and flattens near
        // the ends.
        return t * t * (3.0m - 2.0m * t);
    }

    /// <summary>
    /// Logistic function: 0 maps to 0.5, large positive values approach 1 and large negative values
    /// approach 0.
    /// </summary>
    private static double SmoothCoef(double x) => 1.0 / (1.0 + Math.Exp(-x));

    /// <summary>
    /// Returns the population standard deviation divided by the mean, computed in double on the raw
    /// values. For example, 1 and 3 give 1/2 = 0.5.
    /// </summary>
    private static double GetLogActivityStdPct(List<decimal> values)
    {
        if (values == null || values.Count == 0) return 0.0;
        double mean = values.Average(v => (double) v);
        // A zero mean would divide by zero, so 0 is returned, the same as for empty input.
        if (mean == 0.0) return 0.0;

        double varianceAccum = 0.0;
        foreach (var v in values)
        {
            double diff = (double) v - mean;
            varianceAccum += diff * diff;
        }
        return (Math.Sqrt(varianceAccum / values.Count)) / mean;
    }

    /// <summary>
    /// Values of 10 or more are truncated to whole numbers, so 123.9 becomes 123. Smaller ones,
    /// including negatives, keep four decimals with Math.Round's default to-even rule, so 1.23456
    /// becomes 1.2346.
    /// </summary>
    internal static decimal PreciseRound(decimal value) =>
        value >= 10.0m ? decimal.Truncate(value) : Math.Round(value, 4);
}
