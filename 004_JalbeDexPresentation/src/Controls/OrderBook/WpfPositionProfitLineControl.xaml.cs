/*
 * Code-behind for the position-profit line view, which only loads its XAML content and has no
 * logic of its own.
 */
using System.Windows.Controls;

namespace JalbeDex.Presentation.Controls.OrderBook
{
    /// <summary>
    /// Interaction logic for WpfPositionProfitLineControl.xaml
    /// </summary>
    public partial class WpfPositionProfitLineControl : UserControl
    {
        public WpfPositionProfitLineControl()
        {
            InitializeComponent();
        }
    }
}
