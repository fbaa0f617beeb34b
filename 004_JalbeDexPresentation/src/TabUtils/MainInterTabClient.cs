/*
 * Tells Dragablz where a torn-out tab goes by building a new WorkspaceWindow with the shared
 * state, interaction and workspace configuration services. Each window's DataContext comes from a
 * factory delegate called with a Guid. GetNewHost always passes a fresh Guid, while
 * GetNewHostByGuid passes the caller's id. When a window loses its last tab, the window or its
 * layout branch is closed.
 */
using Dragablz;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.Presentation.SystemSpecific.StateServices;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.ViewModels.Main;
using JalbeDex.Presentation.Windows;
using JalbeDex.Presentation.Windows.Helpers;
using System;
using System.Windows;

namespace JalbeDex.Presentation.TabUtils;

public class MainInterTabClient : DefaultInterTabClient
{
    private readonly ILogger<MainInterTabClient> _logger;
    /// <summary>
    /// Called with a Guid to produce the view model for each new workspace window.
    /// </summary>
    private readonly CreateSavableViewModel<WorkspaceWindowViewModel> _createWorkspaceWindowViewModel;
    private readonly ApplicationStateService _applicationStateService;
    private readonly WindowInteractionService _windowInteractionService;
    private readonly AppConfiguration _appConfiguration;

    public MainInterTabClient(
        ILogger<MainInterTabClient> logger, 
        CreateSavableViewModel<WorkspaceWindowViewModel> createWorkspaceWindowViewModel,
        ApplicationStateService applicationStateService,
        WindowInteractionService windowInteractionService,
        AppConfiguration appConfiguration)
    {
        _logger = logger;
        _createWorkspaceWindowViewModel = createWorkspaceWindowViewModel;
        _logger.LogInformation("Initialized MainInterTabClient");
        _applicationStateService = applicationStateService;
        _windowInteractionService = windowInteractionService;
        _appConfiguration = appConfiguration;
    }
    public override INewTabHost<Window> GetNewHost(IInterTabClient interTabClient, object partition, TabablzControl source)
    {
        var window = new WorkspaceWindow(_applicationStateService, _windowInteractionService, _appConfiguration.WorkspaceGenericConfiguration)
        {
            DataContext = _createWorkspaceWindowViewModel.Invoke(Guid.NewGuid())
        };

        // The host pairs the window with its tabControl, which is where Dragablz places the
        // dragged tab.
        return new NewTabHost<Window>(window, window.tabControl);
    }

    /// <summary>
    /// Same as GetNewHost except that the view model gets the supplied guid; the interTabClient,
    /// partition and source arguments are not used.
    /// </summary>
    public INewTabHost<Window> GetNewHostByGuid(IInterTabClient interTabClient, object partition, TabablzControl source, Guid guid)
    {
        var window = new WorkspaceWindow(_applicationStateService, _windowInteractionService, _appConfiguration.WorkspaceGenericConfiguration)
        {
            DataContext = _createWorkspaceWindowViewModel.Invoke(guid)
        };

        return new NewTabHost<Window>(window, window.tabControl);
    }

    public TabEmptiedResponse TabEmptiedHandler(TabablzControl tabControl, Window window)
    {
        // Gives the same answer for every control and window.
        return TabEmptiedResponse.CloseWindowOrLayoutBranch;
    }
}
