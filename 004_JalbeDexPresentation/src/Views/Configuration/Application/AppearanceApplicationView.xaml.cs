/*
 * Code-behind for a WPF user control whose only work is loading its XAML layout.
 */
using System.Windows.Controls;
namespace JalbeDex.Presentation.Views.Configuration.Application
{
public partial class AppearanceApplicationView : UserControl
    {
        public AppearanceApplicationView()
        {
            InitializeComponent();
        }
    }
}
