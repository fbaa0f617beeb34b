using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.ApplicationCore.UseCases.Heatmap.HeatmapGetDensitiesSnapshot;

/// <summary>
/// The heatmap densities of a pair that stood within [StartUtc, EndUtc] with at least MinVolume.
/// </summary>
public sealed record HeatmapGetDensitiesSnapshotInput(
    CommonExchangeType Exchange,
    CurrencyPair CurrencyPair,
    DateTime StartUtc,
    DateTime EndUtc,
    decimal MinVolume);
