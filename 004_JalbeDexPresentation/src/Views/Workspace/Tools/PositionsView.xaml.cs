using System.Windows;
using System.Windows.Controls;

namespace JalbeDex.Presentation.Views.Workspace.Tools;

/// <summary>
/// Interaction logic for PositionsView.xaml
/// </summary>
public partial class PositionsView : UserControl
{
    /// <summary>
    /// Code-behind only loads the XAML; the grid is filled through the markup.
    /// </summary>
    public PositionsView()
    {
        InitializeComponent();
    }
}
