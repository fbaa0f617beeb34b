/*
 * Exposes the trade service's positions as a read-only collection for binding, together with a
 * loading flag that follows the service's Initializing and Initialized events. The collection is
 * subscribed to off the main thread and assigned through a notifying setter, so bindings update
 * once it arrives.
 */
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Localization.Services;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading;
using JalbeDex.Presentation.ViewModels.Base;
using System.Threading.Tasks;
using System.Windows;
using System.Collections.ObjectModel;

namespace JalbeDex.Presentation.ViewModels.Main.WorkspaceSidePanel
{
    public class PositionsViewModel : ViewModelBase
    {
        // properties ------------
        public ReadOnlyObservableCollection<Position> Positions
        {
            get => GetProperty(ref _positions);
            // SetProperty raises the change notification itself, so the background assignment
            // below needs no separate OnPropertyChanged call.
            set => SetProperty(ref _positions, value);
        }
        public bool IsLoading
        {
            get => GetProperty(ref _isLoading);
            set => SetProperty(ref _isLoading, value);
        }

        // fields ------------
        private readonly TradeService _tradeService;
        private ReadOnlyObservableCollection<Position> _positions;
        private bool _isLoading;

        // constructors ------------
        public PositionsViewModel(InternalTabViewModel parent, TradeService tradeService)
        {
            _tradeService = tradeService;
            // The work is synchronous, so the lambda returns Task.CompletedTask; running it
            // through AvoidMainThread keeps the subscription off the UI thread. Positions is null
            // until it finishes.
            _ = Executor.AvoidMainThread(() =>
            {
                Positions = _tradeService.Positions.SubscribeAndGetObservableCollection();
                return Task.CompletedTask;
            });
            // Each Initializing/Initialized pair turns the loading flag on and then off again.
            _tradeService.Initializing += () => IsLoading = true;
            _tradeService.Initialized += () => IsLoading = false;
        }
    }
}
