/*
 * On first load, builds a screener control from the ScreenerViewModel's adapter and adds it to a
 * markup-defined grid. Without that view model, nothing is added.
 */
using System.Windows;
using System.Windows.Controls;
using JalbeDex.Presentation.Controls.Screener;
using JalbeDex.Presentation.ViewModels.Screener;

namespace JalbeDex.Presentation.Views.Workspace.Tools;

/// <summary>
/// Interaction logic for ScreenerView.xaml
/// </summary>
public partial class ScreenerView : UserControl
{
    public ScreenerView()
    {
        InitializeComponent();
        Loaded += ScreenerView_Loaded;
    }

    private void ScreenerView_Loaded(object sender, RoutedEventArgs e)
    {
        // Unsubscribing keeps a later Loaded event from adding a second control.
        Loaded -= ScreenerView_Loaded;

        if (DataContext is not ScreenerViewModel viewModel)
        {
            return;
        }

        var screenerControl = new WpfScreenerControl(viewModel.ScreenerAdapter);
        ScreenerGrid.Children.Add(screenerControl);
    }
}
