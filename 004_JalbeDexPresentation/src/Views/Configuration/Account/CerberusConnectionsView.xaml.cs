/*
 * Code-behind for a WPF user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace JalbeDex.Presentation.Views.Configuration.Account;

public partial class CerberusConnectionsView : UserControl
{
    public CerberusConnectionsView()
    {
        InitializeComponent();
    }
}
