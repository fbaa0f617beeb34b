/*
 * Exposes one order book position's side, profit, size and PnL change from an OrderBookAdapter as
 * display values for a profit cell. Each getter reads the adapter on every access instead of
 * caching. A weak subscription to the adapter's PropertyChanged translates each raw change into
 * notifications for the derived properties that depend on it, so bindings refresh without the
 * adapter keeping this view model alive.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using System.ComponentModel;
using System.Globalization;
using System.Windows;


namespace JalbeDex.Presentation.ViewModels.OrderBook;

/// <summary>
/// ViewModel for the profit display cell in the order book spreadsheet.
/// Provides formatted properties for PositionSide, PositionProfit, PositionQuantity.
/// Syncs with OrderBookAdapter's raw fields through a weak property-changed subscription.
/// </summary>
public class OrderBookProfitViewModel : ViewModelBase
{
    private readonly OrderBookAdapter _orderBookAdapter;

    public string PositionSide => _orderBookAdapter.PositionSide;

    /// <summary>
    /// Compares against the enum's name, so any other side string, including null, yields false.
    /// </summary>
    public bool IsLong => _orderBookAdapter.PositionSide == CommonPositionSide.Long.ToString();

    /// <summary>
    /// The sign is removed before formatting and put back in front of the dollar sign: a profit of
    /// -12.5 becomes "-$" followed by the formatted 12.5.
    /// </summary>
    public string PositionProfit => (_orderBookAdapter.PositionProfit < 0 ? "-" : "") + "$" + PlotUtilities.GetQuantityText( Math.Abs(_orderBookAdapter.PositionProfit), true);

    public string PositionQuantity => "$" + PlotUtilities.GetQuantityText(_orderBookAdapter.PositionQuantity, true);

    /// <summary>
    /// PNL percentage formatted with two decimals.
    /// </summary>
    public string PositionChange => _orderBookAdapter.PositionChange.ToString("P2", CultureInfo.InvariantCulture);

    /// <summary>
    /// Raw fraction behind PositionChange: 0.0123 here is shown there as "1.23 %" under the
    /// invariant culture's P2 format.
    /// </summary>
    public decimal PositionChangeValue => _orderBookAdapter.PositionChange;

    public bool HasPosition => _orderBookAdapter.HasPosition;

    public OrderBookProfitViewModel(OrderBookAdapter orderBookAdapter)
    {
        _orderBookAdapter = orderBookAdapter;

        // The weak handler lets the view model be collected while the adapter is still alive, so
        // no explicit unsubscribe is needed.
        WeakEventManager<OrderBookAdapter, PropertyChangedEventArgs>.AddHandler(_orderBookAdapter, nameof(OrderBookAdapter.PropertyChanged), OrderBookAdapter_PropertyChanged);
    }

    private void OrderBookAdapter_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Adapter properties not listed here are ignored; PositionSide and PositionChange each fan
        // out to two dependent properties.
        switch (e.PropertyName)
        {
            case nameof(OrderBookAdapter.PositionSide):
                OnPropertyChanged(nameof(PositionSide));
                OnPropertyChanged(nameof(IsLong));
                break;
            case nameof(OrderBookAdapter.PositionProfit):
                OnPropertyChanged(nameof(PositionProfit));
                break;
            case nameof(OrderBookAdapter.PositionQuantity):
                OnPropertyChanged(nameof(PositionQuantity));
                break;
            case nameof(OrderBookAdapter.PositionChange):
                OnPropertyChanged(nameof(PositionChange));
                OnPropertyChanged(nameof(PositionChangeValue));
                break;
            case nameof(OrderBookAdapter.HasPosition):
                OnPropertyChanged(nameof(HasPosition));
                break;
        }
    }
}
