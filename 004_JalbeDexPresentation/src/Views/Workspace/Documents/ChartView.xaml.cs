/*
 * Hosts a chart control in a markup-defined grid and switches the chart to any currency pair
 * dropped onto the view. The chart control, built once on the first Loaded event, and the drop
 * handler both use the ChartViewModel in DataContext.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.ViewModels.Main;
using JalbeDex.Presentation.Controls.Chart;

namespace JalbeDex.Presentation.Views.Workspace.Documents;

/// <summary>
/// Interaction logic for ChartView.xaml
/// </summary>
public partial class ChartView : UserControl
{
    /// <summary>
    /// Returning null gives this control no automation peer of its own.
    /// </summary>
    protected override AutomationPeer OnCreateAutomationPeer() { return null; }

    public ChartView()
    {
        this.InitializeComponent();
        Loaded += ChartContent_Loaded;
    }
    
    private void ChartContent_Loaded(object sender, RoutedEventArgs e)
    {
        // Loaded can fire again when the view re-enters the tree, so unsubscribing first keeps a
        // second chart control from being added.
        Loaded -= ChartContent_Loaded;
        
        if (DataContext is ChartViewModel viewModel)
        {
            // Instantiate the control on the actual UI thread
            var chartControl = new WpfChartControl(viewModel.ChartAdapter);
            ChartGrid.Children.Add(chartControl);
        }
    }
    
    #region Drag And Drop
    
    private void OnDragDrop(object sender, DragEventArgs e)
    {
        var currencyPair = e.Data.GetData(typeof(CurrencyPair)) as CurrencyPair;
        if (currencyPair is null)
        {
            return;
        }

        // Assumes DataContext is a ChartViewModel, since any other value makes this cast throw.
        var viewModel = (ChartViewModel)this.DataContext;
        viewModel.SetCurrencyPair(currencyPair);
    }

    private void OnDragEnter(object sender, DragEventArgs e)
    {
        if (!e.Data.GetDataPresent(typeof(CurrencyPair)) || sender == e.Source)
        {
            e.Effects = DragDropEffects.None;
        }
    }
    
    #endregion
}
