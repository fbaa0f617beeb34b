/*
 * Keeps an observable list of preset fields in step with which volume thresholds of one settings
 * object carry a value override. The constructor attaches a handler to each threshold, keeps it
 * for later removal, and then syncs every field once so the list starts out correct. Each later
 * change re-checks only the threshold that raised it.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Utilities;
using System.ComponentModel;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Volume;

public sealed class OrderBookVolumeOverwrittenFieldsBridge : IDisposable
{
	private readonly OrderBookVolumeSettings presetLocal;
	private readonly EnhancedObservableCollection<OrderBookPresetField> overwrittenFields;
	private readonly Dictionary<OrderBookVolumeThresholdField, PropertyChangedEventHandler> subscriptions = [];
	private bool disposed;

	public OrderBookVolumeOverwrittenFieldsBridge(
		OrderBookVolumeSettings presetLocal,
		EnhancedObservableCollection<OrderBookPresetField> overwrittenFields)
	{
		this.presetLocal = presetLocal;
		this.overwrittenFields = overwrittenFields;

		foreach (var pair in presetLocal.Thresholds)
		{
			// The lambda captures pair, which is a new variable in each foreach iteration, so each
			// handler syncs its own field; the handler is stored so Dispose can detach that same
			// delegate.
			PropertyChangedEventHandler handler = (_, _) =>
				Sync(pair.Key);
			subscriptions[pair.Key] = handler;
			pair.Value.PropertyChanged += handler;
		}

		SyncAll();
	}

	private static OrderBookPresetField ToPresetField(OrderBookVolumeThresholdField field) =>
		OrderBookVolumeThresholdDescriptors.Get(field).PresetField;

	private void Sync(OrderBookVolumeThresholdField field)
	{
		var presetField = ToPresetField(field);
		var isOverwritten = presetLocal.Get(field).HasValueOverride;

		// An overridden field is added only if it is absent, which keeps each preset field in the
		// list at most once; a field that isn't overridden is removed.
		if (isOverwritten)
		{
			if (!overwrittenFields.Contains(presetField))
				overwrittenFields.Add(presetField);
		}
		else
			overwrittenFields.Remove(presetField);
	}

	private void SyncAll()
	{
		// Walks the shared enum list, which is the same list OrderBookVolumeSettings uses to
		// create its thresholds, so each field has a threshold to read.
		foreach (var field in OrderBookDefaultsFields.VolumeThresholds)
			Sync(field);
	}

	public void Dispose()
	{
		if (disposed)
			return;

		disposed = true;
		foreach (var pair in presetLocal.Thresholds)
		{
			// TryGetValue skips any threshold that has no stored handler.
			if (subscriptions.TryGetValue(pair.Key, out var handler))
				pair.Value.PropertyChanged -= handler;
		}
		subscriptions.Clear();
	}
}
