/*
 * Owns one threshold setting per volume threshold field and turns each setting's change into a
 * change named after its field, plus a change for IsEmpty. A reverse map finds the field for the
 * sender of each event. ResetAll mutes this forwarding while every threshold resets, then raises
 * one change per field and one for IsEmpty. Listeners therefore get a single batch instead of one
 * event per inner property change.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Utilities;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Volume;

public sealed class OrderBookVolumeSettings : NotifyPropertyChangedBase, IDisposable
{
	private bool disposed;
	private readonly Dictionary<OrderBookVolumeThresholdField, OrderBookVolumeThresholdSetting> thresholds = [];
	/// <summary>
	/// ReferenceEqualityComparer makes lookups depend on the instance and not on any Equals the
	/// setting may define, so each sender maps back to the exact field it was created for.
	/// </summary>
	private readonly Dictionary<OrderBookVolumeThresholdSetting, OrderBookVolumeThresholdField> thresholdToField = new(ReferenceEqualityComparer.Instance);
	private bool isResetting;

	public OrderBookVolumeSettings()
	{
		foreach (var field in OrderBookDefaultsFields.VolumeThresholds)
		{
			var threshold = new OrderBookVolumeThresholdSetting();
			thresholds[field] = threshold;
			thresholdToField[threshold] = field;

			threshold.PropertyChanged += OnThresholdPropertyChanged;
		}
	}

	public IReadOnlyDictionary<OrderBookVolumeThresholdField, OrderBookVolumeThresholdSetting> Thresholds => thresholds;

	public OrderBookVolumeThresholdSetting Get(OrderBookVolumeThresholdField field) => thresholds[field];

	/// <summary>
	/// Empty means that no threshold has either a value override or a mode override.
	/// </summary>
	public bool IsEmpty => thresholds.Values.All(threshold => !threshold.HasValueOverride && !threshold.HasModeOverride);

	private void OnThresholdPropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		// While ResetAll runs, threshold events are dropped here and replaced by the batch raised
		// after the loop.
		if (isResetting)
			return;

		if (sender is OrderBookVolumeThresholdSetting threshold && thresholdToField.TryGetValue(threshold, out var field))
			OnPropertyChanged(field.ToString());

		OnPropertyChanged(nameof(IsEmpty));
	}

	public void ResetAll()
	{
		isResetting = true;
		// finally clears the flag even if a reset throws; otherwise every later threshold change
		// would be silently dropped.
		try
		{
			foreach (var threshold in thresholds.Values)
				threshold.ResetAll();
		}
		finally
		{
			isResetting = false;
		}

		foreach (var field in thresholds.Keys)
			OnPropertyChanged(field.ToString());
		OnPropertyChanged(nameof(IsEmpty));
	}

	public void Dispose()
	{
		if (disposed)
			return;

		disposed = true;
		foreach (var item in thresholds)
			item.Value.PropertyChanged -= OnThresholdPropertyChanged;
	}
}
