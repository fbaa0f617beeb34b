/*
 * Groups a market key with a volume threshold settings object and a trade quantity defaults
 * object. It re-raises each child's PropertyChanged as its own, passing the original event args
 * on, so listeners see the child's property name with this model as sender. Dispose detaches both
 * forwarders and then disposes the volume settings.
 */
using JalbeDex.ApplicationCore.Primitives.Records;
using System.ComponentModel;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Volume;

public sealed class OrderBookMarketDefaultsConfigurationModel : IDisposable
{
	private bool disposed;
	private readonly OrderBookMarketDefaultsKey key;
	private readonly OrderBookVolumeSettings volume;
	private readonly OrderBookTradeQuantityDefaults tradeQuantities;

	public OrderBookMarketDefaultsConfigurationModel(OrderBookMarketDefaultsKey key)
	{
		this.key = key;
		volume = new();
		tradeQuantities = new();

		VolumeSettings.PropertyChanged += OnVolumeSettingsPropertyChanged;
		TradeQuantityDefaults.PropertyChanged += OnTradeQuantityDefaultsPropertyChanged;
	}

	public OrderBookMarketDefaultsKey Key => key;

	public OrderBookVolumeSettings VolumeSettings => volume;

	public OrderBookTradeQuantityDefaults TradeQuantityDefaults => tradeQuantities;

	public event PropertyChangedEventHandler? PropertyChanged;

	private void OnVolumeSettingsPropertyChanged(object? sender, PropertyChangedEventArgs e)
		=> PropertyChanged?.Invoke(this, e);

	private void OnTradeQuantityDefaultsPropertyChanged(object? sender, PropertyChangedEventArgs e)
		=> PropertyChanged?.Invoke(this, e);

	public void Dispose()
	{
		// The flag makes repeated Dispose calls no-ops, so the handlers are removed and the volume
		// settings are disposed a single time.
		if (disposed)
			return;

		disposed = true;

		VolumeSettings.PropertyChanged -= OnVolumeSettingsPropertyChanged;
		TradeQuantityDefaults.PropertyChanged -= OnTradeQuantityDefaultsPropertyChanged;
		// Handlers are detached before disposal, so nothing the volume settings raise during
		// disposal is forwarded.
		VolumeSettings.Dispose();
	}
}
