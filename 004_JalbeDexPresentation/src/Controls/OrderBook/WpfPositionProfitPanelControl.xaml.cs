/*
 * Code-behind for the position-profit panel view, which only loads its XAML content and has no
 * logic of its own.
 */
using System.Windows.Controls;

namespace JalbeDex.Presentation.Controls.OrderBook
{
    /// <summary>
    /// Interaction logic for WpfPositionProfitPanelControl.xaml
    /// </summary>
    public partial class WpfPositionProfitPanelControl : UserControl
    {
        public WpfPositionProfitPanelControl()
        {
            InitializeComponent();
        }
    }
}
