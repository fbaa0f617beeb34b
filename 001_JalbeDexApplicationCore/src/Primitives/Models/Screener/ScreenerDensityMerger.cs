/*
 * Merges screener density records with nearby prices into single records once a summary has been
 * built. MergeNearby sorts the records by price and walks them once. A record joins the current
 * run when its relative gap from the last run member is within the fraction. Fold then collapses
 * each run into one record with summed volumes and a volume-weighted price.
 */
namespace JalbeDex.ApplicationCore.Primitives.Models.Screener;

/// <summary>
/// Дополнительная консолидация близких по цене плотностей уже после сбора сводки.
/// </summary>
public static class ScreenerDensityMerger
{
    /// <summary>
    /// Объединяет records, чьи <c>PriceLevel</c> находятся в пределах
    /// <paramref name="mergeFraction"/> от предыдущего уже-взятого уровня
    /// (относительное расстояние). Объём суммируется, цена берётся
    /// как volume-weighted average. <c>PriceLevelLow</c>/<c>PriceLevelHigh</c>
    /// пересчитываются как min/max по входу.
    /// </summary>
    public static List<ScreenerUpdate> MergeNearby(
        IEnumerable<ScreenerUpdate> levels,
        decimal mergeFraction)
    {
        IList<ScreenerUpdate> items = levels as IList<ScreenerUpdate> ?? levels.ToList();

        // A fraction of zero or less turns merging off. Such calls, and inputs of zero or one
        // record, get a new list in input order, without sorting.
        if (mergeFraction <= decimal.Zero || items.Count <= 1)
            return items.ToList();

        List<ScreenerUpdate> sorted = items.OrderBy(static l => l.PriceLevel).ToList();
        List<ScreenerUpdate> result = new(sorted.Count);

        List<ScreenerUpdate> run = new() { sorted[0] };

        for (int i = 1; i < sorted.Count; i++)
        {
            ScreenerUpdate current = sorted[i];
            // The gap is measured from the last run member, not the first, so small steps can
            // chain past the fraction: with 0.005, prices 100, 100.4 and 100.8 all fall into one
            // run.
            ScreenerUpdate anchor = run[^1];
            decimal anchorRef = anchor.PriceLevelHigh > decimal.Zero
                ? anchor.PriceLevelHigh
                : anchor.PriceLevel;

            // A non-positive reference never merges, which also keeps the divisor from being zero.
            // When the anchor's upper bound lies above the current price the ratio is negative,
            // and that record still merges.
            if (anchorRef > decimal.Zero
                && (current.PriceLevel - anchorRef) / anchorRef <= mergeFraction)
            {
                run.Add(current);
            }
            else
            {
                result.Add(Fold(run));
                run = new List<ScreenerUpdate> { current };
            }
        }

        // The loop folds a run only when a later record breaks it, so the last open run is folded
        // here.
        result.Add(Fold(run));

        return result;
    }

    private static ScreenerUpdate Fold(List<ScreenerUpdate> run)
    {
        // A one-record run comes back as the same instance, not a copy.
        if (run.Count == 1)
            return run[0];

        decimal total = run.Sum(static l => l.PriceLevelVolume);
        decimal baseVolume = run.Sum(static l => l.BaseVolume);
        decimal delta = run.Sum(static l => l.Delta);
        // Example: prices 100 and 100.4 with volumes 10 and 30 give (1000 + 3012) / 40 = 100.3.
        // With zero total volume the plain mean price is used instead.
        decimal weighted = total > decimal.Zero
            ? run.Sum(static l => l.PriceLevel * l.PriceLevelVolume) / total
            : run.Average(static l => l.PriceLevel);

        // Самый сильный из run задаёт валютную пару и сторону (IsBuyer).
        ScreenerUpdate peak = run.OrderByDescending(static l => l.PriceLevelVolume).First();

        // The constructor seeds the ScreenerKey and both bounds from the weighted price, and the
        // initializer then widens the bounds to the run's min and max. On equal peak volumes the
        // stable sort keeps the lowest-priced record.
        return new ScreenerUpdate(
            currencyPair: peak.CurrencyPair,
            priceLevel: weighted,
            priceLevelVolume: total,
            baseVolume: baseVolume,
            distanceFromSpread: run.Min(static l => l.DistanceFromSpread),
            foundTimestamp: run.Min(static l => l.FoundTimestamp),
            isBuyer: peak.IsBuyer,
            volatility: run.Max(static l => l.Volatility),
            delta: delta,
            deltaTime: run.Max(static l => l.DeltaTime),
            densityErosionTime: run.Max(static l => l.DensityErosionTime),
            percentageDelta: total > decimal.Zero
                ? (delta / total) * 100m
                : decimal.Zero)
        {
            PriceLevelLow = run.Min(static l => l.PriceLevelLow),
            PriceLevelHigh = run.Max(static l => l.PriceLevelHigh)
        };
    }
}
