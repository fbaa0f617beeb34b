/*
 * Backs the screen shown during automatic login, exposing one bindable LoadingText that starts as
 * "Logging in..." and notifies through the base helpers.
 */
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Services.State;
using JalbeDex.Presentation.ViewModels.Base;
using Microsoft.Extensions.Logging;

namespace JalbeDex.Presentation.ViewModels.Authentication
{
    public class LoggingViewModel : ViewModelBase
    {
        private string _loadingText = "Logging in...";
        public string LoadingText
        {
            get => GetProperty(ref _loadingText);
            set => SetProperty(ref _loadingText, value);
        }

        public LoggingViewModel() { }
    }
}
