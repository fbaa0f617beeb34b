/*
 * Sets up the main window's workspace manager. The constructor passes the shared services to the
 * base class and picks the saved state of the main window. It then wires the tab factory and the
 * inter-tab client, and restores the saved application state for that window. Disposal runs the
 * base cleanup first and then logs it.
 */
using System;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.ApplicationCore.Primitives.Models.SessionState;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.Presentation.SystemSpecific;
using JalbeDex.Presentation.TabUtils;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.ViewModels.Configuration.Application;
using JalbeDex.Presentation.ViewModels.Main.Widgets;

namespace JalbeDex.Presentation.ViewModels.Main
{
    public class MainViewModel : WorkspaceManagerViewModel
    {
        #region Fields

        private readonly ILogger<MainViewModel> _logger;

        #endregion

        #region Constructors

        public MainViewModel(
            ILogger<MainViewModel> logger,
            CreateSavableChildViewModel<WorkspaceTabViewModel, WorkspaceManagerViewModel>
                createWorkspaceTabItemViewModel,
            CreateViewModel<ApplicationConfigurationViewModel> createConfigurationViewModel,
            AppConfiguration appConfiguration,
            IHandlingNotificationManager notificationManager,
            SessionStatusViewModel sessionStatusViewModel,
            IDockManagerService dockManagerService,
            ExchangeInfoService exchangeInfoService,
            MainInterTabClient mainInterTabClient,
            ApplicationStateSaveModel applicationStateSaveModel,
            OverlayClockEventService overlayClockEventService,
            TradingSessionEventService tradingSessionEventService)
            : base(appConfiguration, notificationManager, sessionStatusViewModel, dockManagerService,
                exchangeInfoService)
        {
            _logger = logger;

            // Find returns null when no saved window is flagged as main, such as when the saved
            // state has no windows, so a new WindowSaveModel is used and its Guid is passed to
            // Load.
            var mainWindowSaveModel = applicationStateSaveModel.WindowSaveModels.Find(model => model.IsMainWindow) ??
                                      new WindowSaveModel();

            Factory = CreateWorkspaceTabItemVM;

            _createWorkspaceTabItemViewModel = createWorkspaceTabItemViewModel;

            MainInterTabClient = mainInterTabClient;

            _logger.LogInformation("Initialized MainViewModel");

            // Load runs last, so Factory, the tab delegate and MainInterTabClient are already
            // assigned when it runs.
            Load(applicationStateSaveModel, mainWindowSaveModel.Guid);
        }

        #endregion

        #region  Base Overrides
        public override void Dispose()
        {
            // The base cleanup runs before the log call, so the message is written only if
            // base.Dispose returns without throwing.
            base.Dispose();

            _logger.LogInformation("MainViewModel has been disposed.");
        }

        #endregion
    }
}
