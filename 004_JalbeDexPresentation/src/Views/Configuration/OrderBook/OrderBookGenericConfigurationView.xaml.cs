/*
 * Code-behind for a WPF user control whose only work is loading its XAML-defined layout.
 */
using System.Windows.Controls;
namespace JalbeDex.Presentation.Views.Configuration.OrderBook
{
public partial class OrderBookGenericConfigurationView : UserControl
    {
        public OrderBookGenericConfigurationView()
        {
            InitializeComponent();
        }
    }
}
