/*
 * Ties a workspace tab's docking manager to the view's load and unload. On load it registers the
 * manager with DockManagerService under the tab's Guid, creates a layout strategy and hooks a
 * one-shot Unloaded handler. On unload it saves the layout, disposes the strategy, unregisters the
 * manager and re-arms Loaded.
 */
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.Presentation.Resources.AvalonDock;
using JalbeDex.Presentation.SystemSpecific;
using JalbeDex.Presentation.SystemSpecific.StateServices;
using JalbeDex.Presentation.ViewModels.Main;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace JalbeDex.Presentation.Views.Workspace
{
	public partial class WorkspaceTabView : UserControl
	{
		private readonly DockManagerService _dockManagerService;
		private LayoutUpdateStrategy? _layoutUpdateStrategy;

		protected override AutomationPeer? OnCreateAutomationPeer()
		{
			return null;
		}

		public WorkspaceTabView()
		{
			_dockManagerService = DockManagerService.Instance;
			InitializeComponent();
			Loaded += OnLoaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)	
		{
			// Unsubscribed until the view is unloaded, since a docked view may be loaded again when it is moved.
			Loaded -= OnLoaded;

			// A view without a WorkspaceTabViewModel registers nothing, and because Loaded was
			// removed above, it does not retry.
			if (DataContext is not WorkspaceTabViewModel viewModel)
				return;

			var viewModelGuid = viewModel.WorkspaceTabSaveModel.Guid;
			_dockManagerService.RegisterDockManager(viewModelGuid, dockingManager);

			_layoutUpdateStrategy = new LayoutUpdateStrategy(dockingManager);

			RoutedEventHandler? onUnloaded = null;
			onUnloaded = (s, args) =>
			{
				Unloaded -= onUnloaded;
				// The layout is pushed before unregistering, while the Guid still maps to this
				// docking manager.
				_dockManagerService.UpdateLayout(viewModelGuid, dockingManager);
				_layoutUpdateStrategy.Dispose();
				_dockManagerService.UnregisterDockManager(viewModelGuid);
				Loaded += OnLoaded;
			};
			Unloaded += onUnloaded;

			if (viewModel.FullScreenModeManager is FullScreenModeManager manager)
				manager.RegisterFullscreenContainer(FullScreenControlContainer);
		}
	}
}
