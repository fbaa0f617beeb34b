using System.Windows.Controls;

namespace JalbeDex.Presentation.Views.Main;

/// <summary>
/// Interaction logic for ConfirmCloseView.xaml
/// </summary>
public partial class ConfirmCloseView : UserControl
{
    /// <summary>
    /// Code-behind only loads the XAML; behaviour comes from the markup.
    /// </summary>
    public ConfirmCloseView()
    {
        this.InitializeComponent();
    }
}
