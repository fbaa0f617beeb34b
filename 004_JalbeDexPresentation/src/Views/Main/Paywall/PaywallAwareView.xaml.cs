using System.Windows.Controls;

namespace JalbeDex.Presentation.Views.Main.Paywall;

/// <summary>
/// Interaction logic for PaywallAwareView.xaml
/// </summary>
public partial class PaywallAwareView : UserControl
{
    /// <summary>
    /// Code-behind only loads the XAML; behaviour comes from the markup.
    /// </summary>
    public PaywallAwareView()
    {
        this.InitializeComponent();
    }
}
