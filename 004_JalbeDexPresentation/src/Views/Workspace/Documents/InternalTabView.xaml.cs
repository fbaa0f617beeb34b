/*
 * When the view first loads, it passes two of its markup-named containers and the tab's Guid to
 * the full-screen mode manager held by its InternalTabViewModel. Nothing is registered if the view
 * model or manager has another type.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using JalbeDex.Presentation.SystemSpecific.StateServices;
using JalbeDex.Presentation.ViewModels.Main;

namespace JalbeDex.Presentation.Views.Workspace.Documents;

/// <summary>
/// Interaction logic for InternalTabView.xaml
/// </summary>
public partial class InternalTabView: UserControl
{
    protected override AutomationPeer OnCreateAutomationPeer() { return null; }

    public InternalTabView()
    {
        InitializeComponent();
        Loaded += InternalTabView_Loaded;
    }

    private void InternalTabView_Loaded(object sender, RoutedEventArgs e)
    {
        // Unhooking means the registration happens at most once, even if Loaded fires again after
        // the view re-enters the tree.
        Loaded -= InternalTabView_Loaded;
        
        if (DataContext is not InternalTabViewModel internalTabViewModel)
        {
            return;
        }
        
        if (internalTabViewModel.FullScreenModeManager is FullScreenModeManager fullscreenModeManager)
        {
            fullscreenModeManager.RegisterFullscreenableControl(FullscreenableContainer, ContentControlContainer, internalTabViewModel.Guid);
        }
    }
}
