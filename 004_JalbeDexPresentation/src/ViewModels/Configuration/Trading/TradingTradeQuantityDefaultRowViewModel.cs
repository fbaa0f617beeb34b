/*
 * Backs one row of the trade-quantity defaults editor, in one of two scopes chosen by the
 * constructor. A global row edits the Quantity of one OrderBookDefaultQuantityModel directly. A
 * market row edits a nullable per-market override for one TradingQuantityType in an
 * OrderBookTradeQuantityDefaults, where null means the row inherits the global value. A market row
 * also listens to its defaults object and to the configuration's global and per-market change
 * events, so its text, effective value and reset button stay current. Dispose removes the
 * subscriptions that the chosen constructor made.
 */
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;
using JalbeDex.ApplicationCore.Configurations.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Preset;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Volume;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.Presentation.Commands;

namespace JalbeDex.Presentation.ViewModels.Configuration.Trading;

public sealed class TradingTradeQuantityDefaultRowViewModel : NotifyPropertyChangedBase, IDisposable
{
	private readonly OrderBookGenericConfiguration _genericConfiguration;
	private readonly TradingQuantityType _quantityType;
	private readonly OrderBookDefaultQuantityModel _globalModel;
	private readonly OrderBookTradeQuantityDefaults? _marketDefaults;
	private readonly OrderBookMarketDefaultsKey? _marketKey;
	private readonly OrderBookDefaultQuantityModel _labelModel;
	private readonly PropertyChangedEventHandler? _subscribedPropertyChangedHandler;
	private readonly PropertyChangedEventHandler _labelModelNameChangedHandler;

	/// <summary>
	/// In global scope the label and the value come from the same model, so both handlers sit on
	/// one object, and the reset command can never execute.
	/// </summary>
	public TradingTradeQuantityDefaultRowViewModel(
		OrderBookGenericConfiguration genericConfiguration,
		TradingQuantityType quantityType,
		OrderBookDefaultQuantityModel globalModel)
	{
		_genericConfiguration = genericConfiguration;
		_quantityType = quantityType;
		_globalModel = globalModel;
		_labelModel = globalModel;
		ResetCommand = new RelayCommand(_ => { }, _ => false);

		_labelModelNameChangedHandler = OnLabelModelNameChanged;
		_labelModel.PropertyChanged += _labelModelNameChangedHandler;

		_subscribedPropertyChangedHandler = OnGlobalModelPropertyChanged;
		_globalModel.PropertyChanged += _subscribedPropertyChangedHandler;
	}

	/// <summary>
	/// In market scope _globalModel is never assigned and stays null, which is why Dispose checks
	/// it; the label model only supplies the display name.
	/// </summary>
	public TradingTradeQuantityDefaultRowViewModel(
		OrderBookGenericConfiguration genericConfiguration,
		TradingQuantityType quantityType,
		OrderBookTradeQuantityDefaults marketDefaults,
		OrderBookMarketDefaultsKey marketKey,
		OrderBookDefaultQuantityModel labelModel)
	{
		_genericConfiguration = genericConfiguration;
		_quantityType = quantityType;
		_marketDefaults = marketDefaults;
		_marketKey = marketKey;
		_labelModel = labelModel;
        ResetCommand = new RelayCommand(_ => ResetMarketOverride());

		_labelModelNameChangedHandler = OnLabelModelNameChanged;
		_labelModel.PropertyChanged += _labelModelNameChangedHandler;

		_subscribedPropertyChangedHandler = OnMarketDefaultsPropertyChanged;
		_marketDefaults.PropertyChanged += _subscribedPropertyChangedHandler;

		_genericConfiguration.GlobalTradeQuantitiesChanged += OnGlobalTradeQuantitiesChanged;
		_genericConfiguration.MarketTradeQuantitiesChanged += OnMarketTradeQuantitiesChanged;
	}

	public bool IsMarketScope => _marketDefaults is not null;

	public string DisplayName => _labelModel.Name;

	/// <summary>
	/// This is null when the market has no override for this quantity type, and it is always null
	/// in global scope.
	/// </summary>
	private decimal? MarketOverrideValue => _marketDefaults?.Get(_quantityType);

	/// <summary>
	/// This is the global value a market override is compared with; an unlisted quantity type falls
	/// back to DefaultFiatQuantityModel1.
	/// </summary>
	private decimal GlobalResolvedTradeQuantityDefault
		=> _quantityType switch
		{
			TradingQuantityType.Quantity1 => _genericConfiguration.DefaultFiatQuantityModel1.Quantity,
			TradingQuantityType.Quantity2 => _genericConfiguration.DefaultFiatQuantityModel2.Quantity,
			TradingQuantityType.Quantity3 => _genericConfiguration.DefaultFiatQuantityModel3.Quantity,
			TradingQuantityType.Quantity4 => _genericConfiguration.DefaultFiatQuantityModel4.Quantity,
			TradingQuantityType.Quantity5 => _genericConfiguration.DefaultFiatQuantityModel5.Quantity,
			_ => _genericConfiguration.DefaultFiatQuantityModel1.Quantity
		};

	private void ResetMarketOverride()
	{
		if (_marketDefaults is null)
		{
			return;
		}

		_marketDefaults.Set(_quantityType, null);
	}

	/// <summary>
	/// In market scope an empty string stands for no override; in global scope the model's number
	/// is always shown.
	/// </summary>
	public string QuantityText
	{
		get
		{
			if (_marketDefaults is not null)
			{
				return MarketOverrideValue?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
			}

			return _globalModel.Quantity.ToString(CultureInfo.InvariantCulture);
		}
		set
		{
			if (_marketDefaults is not null)
			{
				if (string.IsNullOrWhiteSpace(value))
				{
					ResetMarketOverride();

					return;
				}

				// NumberStyles.Any with the invariant culture accepts forms such as "1,000" (read
				// as 1000) or "1e3". Text that fails to parse is ignored and the previous value
				// stays.
				if (decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsedMarket))
				{
					var global = GlobalResolvedTradeQuantityDefault;
					// Typing the global value stores null rather than a copy: with a global
					// default of 100, entering "100" removes the override, so the row follows
					// later global changes.
					_marketDefaults.Set(
						_quantityType,
						parsedMarket == global ? null : parsedMarket);
				}

				return;
			}

			if (decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsedGlobal))
			{
				_globalModel.Quantity = parsedGlobal;
			}
		}
	}

	/// <summary>
	/// This is shown only for market rows. It resolves the configuration's value for this quantity
	/// type using a pair key with an empty symbol and the row's exchange and market types.
	/// </summary>
	public string EffectiveQuantityText
	{
		get
		{
			if (_marketDefaults is null || _marketKey is null)
			{
                return string.Empty;
			}

			return _genericConfiguration.ResolveTradeQuantityDefault(
				new CurrencyPairKey(string.Empty, _marketKey.Value.ExchangeType, _marketKey.Value.MarketType),
				_quantityType).ToString(CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// The reset button appears only while an override exists, so global rows never show it.
	/// </summary>
	public bool IsResetVisible => MarketOverrideValue.HasValue;

	public ICommand ResetCommand { get; }

	private void OnLabelModelNameChanged(object? sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(OrderBookDefaultQuantityModel.Name))
		{
			OnPropertyChanged(nameof(DisplayName));
		}
	}

	private void OnGlobalModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(OrderBookDefaultQuantityModel.Quantity))
		{
			RaiseQuantityProps();
		}
	}

	private void OnMarketDefaultsPropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		// The defaults object reports changes under the quantity type's enum name, such as
		// "Quantity3", or under IsEmpty; other property names are ignored.
		if (e.PropertyName == _quantityType.ToString() || e.PropertyName == nameof(OrderBookTradeQuantityDefaults.IsEmpty))
		{
			RaiseQuantityProps();
		}
	}

	private void OnGlobalTradeQuantitiesChanged()
	{
		if (_marketDefaults is null)
		{
			return;
		}

		RaiseQuantityProps();
	}

	/// <summary>
	/// Configuration-wide notices are filtered to this row's exchange and market type, so notices
	/// for other markets do nothing.
	/// </summary>
	private void OnMarketTradeQuantitiesChanged(OrderBookMarketDefaultsKey key)
	{
		if (_marketKey is null)
		{
			return;
		}

		if (key.ExchangeType != _marketKey.Value.ExchangeType || key.MarketType != _marketKey.Value.MarketType)
		{
			return;
		}

		RaiseQuantityProps();
	}

	/// <summary>
	/// All three displayed values depend on the same stored numbers, so they are refreshed
	/// together.
	/// </summary>
	private void RaiseQuantityProps()
	{
		OnPropertyChanged(nameof(QuantityText));
		OnPropertyChanged(nameof(EffectiveQuantityText));
		OnPropertyChanged(nameof(IsResetVisible));
	}

	/// <summary>
	/// Global rows unsubscribe from _globalModel; market rows unsubscribe from their defaults
	/// object and from both configuration events, which only the market constructor adds.
	/// </summary>
	public void Dispose()
	{
		_labelModel.PropertyChanged -= _labelModelNameChangedHandler;

		if (_globalModel is not null && _subscribedPropertyChangedHandler is not null)
		{
			_globalModel.PropertyChanged -= _subscribedPropertyChangedHandler;
		}

		if (_marketDefaults is not null && _subscribedPropertyChangedHandler is not null)
		{
			_marketDefaults.PropertyChanged -= _subscribedPropertyChangedHandler;
			_genericConfiguration.GlobalTradeQuantitiesChanged -= OnGlobalTradeQuantitiesChanged;
			_genericConfiguration.MarketTradeQuantitiesChanged -= OnMarketTradeQuantitiesChanged;
		}
	}
}
