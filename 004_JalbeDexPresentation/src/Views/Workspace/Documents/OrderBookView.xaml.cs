/*
 * Hosts an order book control in a markup-defined grid and lets a dropped currency pair retarget
 * the OrderBookViewModel in DataContext. The control is created through the dispatcher after the
 * first Loaded event.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using JalbeDex.Presentation.ViewModels.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.Controls.OrderBook;

namespace JalbeDex.Presentation.Views.Workspace.Documents;

/// <summary>
/// Interaction logic for OrderBookView.xaml
/// </summary>
public partial class OrderBookView : UserControl
{
    protected override AutomationPeer OnCreateAutomationPeer() { return null; }

    public OrderBookView()
    {
        InitializeComponent();
        Loaded += OrderBookContent_Loaded;
    }

    #region Drag And Drop

    private void OnDragEnter(object sender, DragEventArgs e)
    {
        // Refuses the drop when the payload holds no CurrencyPair, or when the event source is the
        // handler's own element. Otherwise the effects offered by the drag source stand.
        if (!e.Data.GetDataPresent(typeof(CurrencyPair)) || sender == e.Source)
        {
            e.Effects = DragDropEffects.None;
        }
    }

    private void OnDrop(object sender, DragEventArgs e)
    {
        var currencyPair = e.Data.GetData(typeof(CurrencyPair)) as CurrencyPair;
        if (currencyPair is null)
        {
            return;
        }

        // Assumes DataContext is an OrderBookViewModel, since any other value makes this cast
        // throw.
        var viewModel = (OrderBookViewModel)DataContext;
        viewModel.SetCurrencyPair(currencyPair);
    }

    
    #endregion
    
    private void OrderBookContent_Loaded(object sender, RoutedEventArgs e)
    {
        Loaded -= OrderBookContent_Loaded;

        var dataContext = DataContext;

        if (dataContext is not OrderBookViewModel viewModel)
        {
            return;
        }
        
        // InvokeAsync queues creation as a later dispatcher operation, so the control is added
        // after this handler returns, using the view model captured here.
        Dispatcher.InvokeAsync(() =>
        {
            // Instantiate the control on the actual UI thread
            var orderBookControl = new WpfOrderBookControl(viewModel.OrderBookAdapter);
            OrderBookGrid.Children.Add(orderBookControl);
        });
    }
}
