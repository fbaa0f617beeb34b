/*
 * Describes each adjustable order book volume threshold in one table, linking its threshold field,
 * its preset field, its translation key, whether zero is allowed and how to write it into an
 * OrderBookPreset. Two dictionaries built from the table at type initialization serve lookups by
 * either field kind. Each descriptor's setter lambda writes through the preset's property, so the
 * preset's own clamping still applies.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Preset;
using JalbeDex.ApplicationCore.Localization.Enums;
using System.Collections.Immutable;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Volume;

/// <summary>
/// One table row. All members are required and init-only, so a descriptor is fixed once it is
/// built.
/// </summary>
public sealed class OrderBookVolumeThresholdDescriptor
{
    public required OrderBookVolumeThresholdField Field { get; init; }
    public required OrderBookPresetField PresetField { get; init; }
    public required TranslationKey TranslationKey { get; init; }
    /// <summary>
    /// True for exactly the three entries whose preset setters keep 0 (ClusterVisibleLimit,
    /// VisibleTickVolume and FilteredTickVolume). The others have setters that turn 0 into 1.
    /// </summary>
    public required bool AllowZero { get; init; }
    /// <summary>
    /// Holds the nameof of the matching OrderBookPreset property, so renaming that property updates
    /// this string too.
    /// </summary>
    public required string PercentPropertyName { get; init; }
    /// <summary>
    /// Assigns through the preset property, so writing 0 to FillLimit stores 1 and writing -2 to
    /// VisibleTickVolume stores 0.
    /// </summary>
    public required Action<OrderBookPreset, decimal> SetRuntimeValue { get; init; }
}

public static class OrderBookVolumeThresholdDescriptors
{
    /// <summary>
    /// Seven entries, listed in this order. The field names match their preset names in every entry
    /// except ClusterVisibleLimit, which pairs with the preset field ClusterNotableLimit and the
    /// key ClusterNotableLimit.
    /// </summary>
    public static IReadOnlyList<OrderBookVolumeThresholdDescriptor> All { get; } =
    [
        new()
        {
            Field = OrderBookVolumeThresholdField.FillLimit,
            PresetField = OrderBookPresetField.FillLimit,
            TranslationKey = TranslationKey.FillLimit,
            AllowZero = false,
            PercentPropertyName = nameof(OrderBookPreset.FillLimit),
            SetRuntimeValue = static (preset, value) => preset.FillLimit = value,
        },
        new()
        {
            Field = OrderBookVolumeThresholdField.LargeVolumeLimit,
            PresetField = OrderBookPresetField.LargeVolumeLimit,
            TranslationKey = TranslationKey.LargeLimit,
            AllowZero = false,
            PercentPropertyName = nameof(OrderBookPreset.LargeVolumeLimit),
            SetRuntimeValue = static (preset, value) => preset.LargeVolumeLimit = value,
        },
        new()
        {
            Field = OrderBookVolumeThresholdField.ExtraLargeVolumeLimit,
            PresetField = OrderBookPresetField.ExtraLargeVolumeLimit,
            TranslationKey = TranslationKey.ExtraLargeLimit,
            AllowZero = false,
            PercentPropertyName = nameof(OrderBookPreset.ExtraLargeVolumeLimit),
            SetRuntimeValue = static (preset, value) => preset.ExtraLargeVolumeLimit = value,
        },
        new()
        {
            Field = OrderBookVolumeThresholdField.ClusterFillLimit,
            PresetField = OrderBookPresetField.ClusterFillLimit,
            TranslationKey = TranslationKey.ClusterFillLimit,
            AllowZero = false,
            PercentPropertyName = nameof(OrderBookPreset.ClusterFillLimit),
            SetRuntimeValue = static (preset, value) => preset.ClusterFillLimit = value,
        },
        new()
        {
            Field = OrderBookVolumeThresholdField.ClusterVisibleLimit,
            PresetField = OrderBookPresetField.ClusterNotableLimit,
            TranslationKey = TranslationKey.ClusterNotableLimit,
            AllowZero = true,
            PercentPropertyName = nameof(OrderBookPreset.ClusterVisibleLimit),
            SetRuntimeValue = static (preset, value) => preset.ClusterVisibleLimit = value,
        },
        new()
        {
            Field = OrderBookVolumeThresholdField.VisibleTickVolume,
            PresetField = OrderBookPresetField.VisibleTickVolume,
            TranslationKey = TranslationKey.VisibleTickVolume,
            AllowZero = true,
            PercentPropertyName = nameof(OrderBookPreset.VisibleTickVolume),
            SetRuntimeValue = static (preset, value) => preset.VisibleTickVolume = value,
        },
        new()
        {
            Field = OrderBookVolumeThresholdField.FilteredTickVolume,
            PresetField = OrderBookPresetField.FilteredTickVolume,
            TranslationKey = TranslationKey.FilteredTickVolume,
            AllowZero = true,
            PercentPropertyName = nameof(OrderBookPreset.FilteredTickVolume),
            SetRuntimeValue = static (preset, value) => preset.FilteredTickVolume = value,
        },
    ];

    /// <summary>
    /// Static initializers run in source order, so these dictionaries must stay below All, or All
    /// is still null when they are built. ToDictionary throws on a repeated key, so a second entry
    /// with the same Field or PresetField makes the first use of this class fail.
    /// </summary>
    private static readonly IReadOnlyDictionary<OrderBookVolumeThresholdField, OrderBookVolumeThresholdDescriptor> _byField =
        All.ToDictionary(static x => x.Field);

    private static readonly IReadOnlyDictionary<OrderBookPresetField, OrderBookVolumeThresholdDescriptor> _byPresetField =
        All.ToDictionary(static x => x.PresetField);

    /// <summary>
    /// Throws KeyNotFoundException for a field that has no entry in All.
    /// </summary>
    public static OrderBookVolumeThresholdDescriptor Get(OrderBookVolumeThresholdField field) => _byField[field];

    /// <summary>
    /// Returns false for a preset field that has no descriptor, such as fields outside this table.
    /// The out value is then null despite the non-nullable type.
    /// </summary>
    public static bool TryGetByPresetField(OrderBookPresetField presetField, out OrderBookVolumeThresholdDescriptor descriptor) =>
        _byPresetField.TryGetValue(presetField, out descriptor!);
}
