using JalbeDex.Presentation.ViewModels.OrderBook;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalbeDex.Presentation.Controls.OrderBook
{
    /// <summary>
    /// Interaction logic for WpfQuantityPickerControl.xaml
    /// </summary>
    public partial class WpfQuantityPickerControl : UserControl
    {
        private OrderBookQuantityPickerViewModel _orderBookQuantityPickerViewModel;

        public WpfQuantityPickerControl()
        {
            InitializeComponent();

            // DataContext is normally assigned after construction, so the view model is also
            // taken from the current DataContext when a key is pressed.
            if(DataContext is OrderBookQuantityPickerViewModel viewModel)
            {
                _orderBookQuantityPickerViewModel = viewModel;
            }
            PreviewKeyDown += WpfQuantityPickerControl_PreviewKeyDown;
        }
        private void WpfQuantityPickerControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape is only handled when the current DataContext is the view model.
            if (e.Key == Key.Escape && DataContext is OrderBookQuantityPickerViewModel currentViewModel)
            {
                _orderBookQuantityPickerViewModel = currentViewModel;
                _orderBookQuantityPickerViewModel.IsEditing = false;
            }
        }

        // Leaving the quantity box ends editing, through the view model's command.
        private void QuantityTextBox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is OrderBookQuantityPickerViewModel viewModel)
                viewModel.LostFocusCommand.Execute(null);
        }
    }
}
