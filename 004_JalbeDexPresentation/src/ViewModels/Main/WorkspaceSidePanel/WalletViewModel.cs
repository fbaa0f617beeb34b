/*
 * Exposes the trade service's asset list for binding and a loading flag that follows the service's
 * Initializing and Initialized events. Unlike the orders and positions panels, it reads the
 * service's existing read-only collection directly instead of subscribing to a new one.
 */
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Localization.Services;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading;
using JalbeDex.Presentation.ViewModels.Base;
using System.Windows;
using System.Collections.ObjectModel;

namespace JalbeDex.Presentation.ViewModels.Main.WorkspaceSidePanel
{
    public class WalletViewModel : ViewModelBase
    {
        // properties ------------
        public ReadOnlyObservableCollection<Asset> Assets
        {
            get => GetProperty(ref _assets);
            // Only this class can set Assets; SetProperty raises the notification bindings need
            // when the collection is replaced.
            private set => SetProperty(ref _assets, value);
        }
        public bool IsLoading
        {
            get => GetProperty(ref _isLoading);
            set => SetProperty(ref _isLoading, value);
        }

        // fields ------------
        private readonly TradeService _tradeService;
        private ReadOnlyObservableCollection<Asset> _assets;
        private bool _isLoading;

        // constructors ------------
        public WalletViewModel(InternalTabViewModel parent, TradeService tradeService)
        {
            _tradeService = tradeService;
            _tradeService.Initializing += () => IsLoading = true;
            // Reads the collection again after every initialization, so bindings pick up whichever
            // instance the service now exposes, and clears the loading flag after that.
            _tradeService.Initialized += () =>
            {
                Assets = _tradeService.Assets.ReadonlyMainObservableCollection;
                IsLoading = false;
            };
            // Assigned right away as well, so the panel shows assets even if Initialized has
            // already fired or never fires.
            Assets = _tradeService.Assets.ReadonlyMainObservableCollection;
        }
    }
}
