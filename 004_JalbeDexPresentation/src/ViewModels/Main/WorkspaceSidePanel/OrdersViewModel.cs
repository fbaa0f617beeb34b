/*
 * Exposes the trade service's orders as a read-only collection for binding and mirrors the
 * service's initialization in IsLoading. The collection is built off the main thread, and the
 * change is then announced on the main thread, so Orders stays null until that work finishes.
 */
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading;
using JalbeDex.Presentation.ViewModels.Base;
using System.Windows;
using System.Collections.ObjectModel;

namespace JalbeDex.Presentation.ViewModels.Main.WorkspaceSidePanel
{
    public class OrdersViewModel : ViewModelBase
    {
        // properties ------------
        public ReadOnlyObservableCollection<Order> Orders { get; private set; }

        // fields ------------
        private readonly TradeService _tradeService;
        private bool _isLoading;

        // constructors ------------
        public OrdersViewModel(InternalTabViewModel parent, TradeService tradeService)
        {
            _tradeService = tradeService;
            // Orders has a plain auto-property setter that raises no notification, so
            // OnPropertyChanged must be called explicitly, on the main thread, after the
            // collection is assigned.
            _ = Executor.AvoidMainThread(async () =>
            {
                Orders = _tradeService.Orders.SubscribeAndGetObservableCollection();
                Executor.UseMainThread(() =>
                {
                    OnPropertyChanged(nameof(Orders));
                });
            });
            // Each Initializing/Initialized pair turns the loading flag on and then off again.
            _tradeService.Initializing += () => IsLoading = true;
            _tradeService.Initialized += () => IsLoading = false;
        }

        public bool IsLoading
        {
            get => GetProperty(ref _isLoading);
            set => SetProperty(ref _isLoading, value);
        }
    }
}
