/*
 * Code-behind for the initialization screen; it only loads the layout defined in XAML.
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace JalbeDex.Presentation.Views.Authorization
{
    public partial class InitializationView : UserControl
    {
        public InitializationView()
        {
            InitializeComponent();
        }
    }
}
