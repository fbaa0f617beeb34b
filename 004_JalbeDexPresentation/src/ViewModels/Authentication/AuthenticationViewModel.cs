/*
 * Hosts the authentication area by exposing whichever view model the shared global navigator
 * currently holds, and chooses the first screen while it is being constructed. If the
 * authenticator says a remembered refresh token should be tried, the logging-in screen is shown
 * and the refresh runs in the background. Success moves on to the initialization view model and
 * failure moves to login. If there is no remembered token, login is shown at once. Navigator
 * StateChanged events are passed on as property changes for CurrentViewModel and IsLoginView, and
 * Dispose detaches that handler.
 */
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Services.State;
using JalbeDex.Presentation.State.Navigators;
using JalbeDex.Presentation.ViewModels;
using JalbeDex.Presentation.ViewModels.Authentication;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.ViewModels.Initialization;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Extensions.Logging;

namespace JalbeDex.Presentation.ViewModels.Authentication
{
    public class AuthenticationViewModel : ViewModelBase
    {
        private readonly IGlobalNavigator _globalNavigator;
        readonly IAuthenticator _authenticator;
        readonly IRenavigator _preloadRenavigator;
        public IRenavigator LoginRenavigator;

        /// <summary>
        /// This value is recomputed on each read, so bindings only learn that it changed through
        /// the StateChanged relay below.
        /// </summary>
        public bool IsLoginView => CurrentViewModel is LoginViewModel;

        public ViewModelBase CurrentViewModel
        {
            // Reads and writes go straight to the global navigator, so this property keeps no
            // state of its own.
            get => _globalNavigator.CurrentViewModel!;
            set => _globalNavigator.CurrentViewModel = value;
        }

        public AuthenticationViewModel(IGlobalNavigator globalNavigator, IAuthenticator authenticator, ViewModelDelegateRenavigator<LoginViewModel> loginRenavigator, ViewModelDelegateRenavigator<InitializationViewModel> preloadRenavigator, ViewModelDelegateRenavigator<LoggingViewModel> loggingRenavigator, ILogger<AuthenticationViewModel> logger)
        {
            _globalNavigator = globalNavigator;
            _authenticator = authenticator;
            LoginRenavigator = loginRenavigator;
            _preloadRenavigator = preloadRenavigator;
            _logger = logger;

            // Subscribing before the Renavigate calls below lets any StateChanged those calls
            // raise reach this view model's bindings.
            _globalNavigator.StateChanged += GlobalNavigatorStateChanged;

            if (_authenticator.ShouldRefreshFromRememberedRefreshToken)
            {
                loggingRenavigator.Renavigate();
                // The task is discarded so the constructor can return while the logging screen
                // stays up; the method below handles the outcome itself.
                _ = TryLoginFromRememberedRefreshToken();
            }
            else
            {
                loginRenavigator.Renavigate();
            }

            _logger.LogInformation("Initialized AuthenticationViewModel");
        }

        private async Task TryLoginFromRememberedRefreshToken()
        {
            // The refresh runs on a thread-pool thread, so each navigation is sent back with
            // Application.Current.Dispatcher.Invoke, because it changes bound view state owned by
            // the UI thread.
            await Task.Run(async () =>
            {
                if (await _authenticator.TryRefreshFromRememberedRefreshToken())
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        _preloadRenavigator.Renavigate();
                    });
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        LoginRenavigator.Renavigate();
                    });
                }
            });
        }

        private void GlobalNavigatorStateChanged()
        {
            OnPropertyChanged(nameof(CurrentViewModel));
            OnPropertyChanged(nameof(IsLoginView));
        }

        public override void Dispose()
        {
            // Unsubscribing keeps the navigator from calling into this instance after disposal.
            _globalNavigator.StateChanged -= GlobalNavigatorStateChanged;
            base.Dispose();
            _logger.LogInformation("AuthenticationViewModel has been disposed.");
        }
    }
}
