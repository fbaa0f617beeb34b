using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.Presentation.ViewModels.Configuration.OrderBook;
using System.Collections.ObjectModel;
using System.Linq;
using CommonExchangeType = JalbeDex.ApplicationCore.Primitives.Enums.Trade.CommonExchangeType;

namespace JalbeDex.Presentation.ViewModels.Configuration.Base
{
	/// <summary>
	/// Scope & market selector shared by pages that edit exchange-scoped
	/// defaults. Owns the TWO-AXIS selection model: scope is WHICH EXCHANGE
	/// (or Global), market is the market FILTER (Spot / Futures). Changing
	/// the scope resets the market to Spot and requests a rebuild; changing
	/// the market requests a rebuild while an exchange scope is selected.
	/// Both axes together form the concrete (exchange × market) key reported
	/// by <see cref="CurrentMarketKey"/>.
	/// </summary>
	public sealed class DefaultsScopeSelectorViewModel : NotifyPropertyChangedBase
	{
		/// <summary>
		/// Set only while the scope setter resets the market, so a scope change raises exactly one
		/// rebuild request instead of two.
		/// </summary>
		private bool _suppressActiveRowsRebuild;

		/// <summary>Raised when the scope or market change implies the active rows should be rebuilt.</summary>
		public event System.Action? ActiveRowsRebuildRequested;

		#region Bound properties

		public ObservableCollection<OrderBookDefaultsScopeSelectionItem> DefaultsScopeOptions { get; } = new();

		private OrderBookDefaultsScopeSelectionItem? _selectedDefaultsScope;

		/// <summary>The scope axis: which exchange's defaults are being edited (Global = exchange-agnostic).</summary>
		public OrderBookDefaultsScopeSelectionItem? SelectedDefaultsScope
		{
			get => _selectedDefaultsScope;
			set
			{
				if (Equals(_selectedDefaultsScope, value))
					return;

				SetProperty(ref _selectedDefaultsScope, value);

				OnPropertyChanged(nameof(IsGlobalScope));
				OnPropertyChanged(nameof(IsExchangeScope));
				OnPropertyChanged(nameof(CurrentMarketKey));

				// Resetting the market inside the scope change must not raise its own rebuild; the
				// finally clears the flag even if a handler throws, so later market changes still
				// request rebuilds.
				_suppressActiveRowsRebuild = true;
				try
				{
					SelectedMarket = MarketType.Spot;
				}
				finally
				{
					_suppressActiveRowsRebuild = false;
				}
				// Raised on every scope change, including a switch to Global, because the row set
				// depends on the scope alone.
				ActiveRowsRebuildRequested?.Invoke();
			}
		}

		private MarketType _selectedMarket;

		/// <summary>The market axis: the Spot / Futures FILTER within the chosen exchange.</summary>
		public MarketType SelectedMarket
		{
			get => _selectedMarket;
			set
			{
				if (_selectedMarket == value)
					return;

				SetProperty(ref _selectedMarket, value);

				OnPropertyChanged(nameof(IsSpotSelected));
				OnPropertyChanged(nameof(IsFuturesSelected));
				OnPropertyChanged(nameof(CurrentMarketKey));

				// In Global scope the market filter has no key to apply, so a market change alone
				// does not require new rows.
				if (IsExchangeScope && !_suppressActiveRowsRebuild)
					ActiveRowsRebuildRequested?.Invoke();
			}
		}

		/// <summary>
		/// A null selection counts as Global, so CurrentMarketKey is null and market changes
		/// request no rebuild until an exchange is picked.
		/// </summary>
		public bool IsGlobalScope
			=> SelectedDefaultsScope?.IsGlobal ?? true;

		public bool IsExchangeScope
			=> !IsGlobalScope;

		public bool IsSpotSelected
		{
			get => SelectedMarket == MarketType.Spot;
			// Radio-style binding: setting false never changes the market, it only re-notifies so
			// the control snaps back to the model's value.
			set
			{
				if (value)
				{
					SelectedMarket = MarketType.Spot;
					return;
				}
				OnPropertyChanged(nameof(IsSpotSelected));
			}
		}

		public bool IsFuturesSelected
		{
			get => SelectedMarket == MarketType.Futures;
			set
			{
				if (value)
				{
					SelectedMarket = MarketType.Futures;
					return;
				}
				OnPropertyChanged(nameof(IsFuturesSelected));
			}
		}

		/// <summary>
		/// The concrete <c>(exchange × market)</c> storage key for the current
		/// selection, or <c>null</c> in Global scope. Derived from the two axes.
		/// </summary>
		public OrderBookMarketDefaultsKey? CurrentMarketKey
			=> SelectedDefaultsScope?.ExchangeType is CommonExchangeType exchangeType
				? new OrderBookMarketDefaultsKey(exchangeType, SelectedMarket)
				: null;

		#endregion

		#region Constructor

		public DefaultsScopeSelectorViewModel()
		{
			// The Global option has a null exchange and is always first, ahead of one option per
			// exchange enum value.
			DefaultsScopeOptions.Add(new OrderBookDefaultsScopeSelectionItem { ExchangeType = null });

			foreach (var exchangeType in System.Enum.GetValues<CommonExchangeType>())
				DefaultsScopeOptions.Add(new OrderBookDefaultsScopeSelectionItem { ExchangeType = exchangeType });

			// Assigning through the setter also resets the market to Spot and raises a rebuild
			// request before any handler can be attached.
			SelectedDefaultsScope = DefaultsScopeOptions.FirstOrDefault(item => item.IsGlobal);
		}

		#endregion
	}
}
