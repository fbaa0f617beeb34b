/*
 * Code-behind for a WPF user control whose only work is loading its XAML layout.
 */
using System.Windows.Controls;
namespace JalbeDex.Presentation.Views.Configuration.Chart
{
public partial class ChartGenericConfigurationView : UserControl
    {
        public ChartGenericConfigurationView()
        {
            InitializeComponent();
        }
    }
}
