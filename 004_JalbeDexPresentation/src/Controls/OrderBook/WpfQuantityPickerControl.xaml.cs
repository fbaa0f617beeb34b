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

            // DataContext is normally assigned after construction, so this branch is usually not
            // taken and Escape is then not handled.
            if(DataContext is OrderBookQuantityPickerViewModel viewModel)
            {
                _orderBookQuantityPickerViewModel = viewModel;
                PreviewKeyDown += WpfQuantityPickerControl_PreviewKeyDown;
            }
        }
        private void WpfQuantityPickerControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // This only runs when the handler was attached, which requires the view model to be
            // set.
            if (e.Key == Key.Escape)
                _orderBookQuantityPickerViewModel.IsEditing = false;
        }

        // Leaving the quantity box ends editing, through the view model's command.
        private void QuantityTextBox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is OrderBookQuantityPickerViewModel viewModel)
                viewModel.LostFocusCommand.Execute(null);
        }
    }
}
