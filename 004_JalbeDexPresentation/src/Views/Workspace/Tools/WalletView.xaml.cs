using System.Windows.Controls;

namespace JalbeDex.Presentation.Views.Workspace.Tools;

/// <summary>
/// Interaction logic for WalletView.xaml
/// </summary>
public partial class WalletView : UserControl
{
    /// <summary>
    /// Code-behind only loads the XAML; behaviour comes from the markup.
    /// </summary>
    public WalletView()
    {
        InitializeComponent();
    }
}
