/*
 * Builds the view model for a workspace window. It passes the shared services to the base manager,
 * sets up tab creation with the injected child factory and the inter-tab client, and then restores
 * the window's state from the saved application state for the given guid. Disposal takes down the
 * workspace tabs before the base cleans up.
 */
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Localization.Services;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.SessionState;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.Presentation.TabUtils;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.ViewModels.Main.Widgets;
using JalbeDex.Presentation.ViewModels.Main.WorkspaceSidePanel;
using JalbeDex.Presentation.Views;
using System;
using System.Net.Http;
using System.Threading.Channels;

namespace JalbeDex.Presentation.ViewModels.Main
{
    public class WorkspaceWindowViewModel : WorkspaceManagerViewModel
    {
        public WorkspaceWindowViewModel(
            ILogger<WorkspaceWindowViewModel> logger,
            CreateSavableChildViewModel<WorkspaceTabViewModel, WorkspaceManagerViewModel> createWorkspaceTabItemViewModel,
            AppConfiguration appConfiguration,
            IHandlingNotificationManager notificationManager,
            SessionStatusViewModel sessionStatusViewModel,
            IDockManagerService dockManagerService,
            ExchangeInfoService exchangeInfoService,
            MainInterTabClient mainInterTabClient,
            ApplicationStateSaveModel applicationStateSaveModel,
            Guid guid) : base(appConfiguration, notificationManager, sessionStatusViewModel, dockManagerService, exchangeInfoService)
        {
            _logger = logger;
            // Both the factory and the child-view-model delegate are set before Load runs, so
            // anything Load creates can use them.
            Factory = CreateWorkspaceTabItemVM;
            _createWorkspaceTabItemViewModel = createWorkspaceTabItemViewModel;
            MainInterTabClient = mainInterTabClient;
            _logger.LogInformation("Initialized WorkspaceWindowViewModel");
            // Load is called last, after logging, and gets the saved application state together
            // with this window's guid.
            Load(applicationStateSaveModel, guid);
        }

        /// <summary>
        /// The tabs are disposed first, while the base is still intact; the message is logged only
        /// after base cleanup has finished.
        /// </summary>
        public override void Dispose()
        {
            DisposeWorkspaceTabs();
            base.Dispose();
            _logger.LogInformation("WorkspaceWindowViewModel has been disposed.");
        }
    }
}
