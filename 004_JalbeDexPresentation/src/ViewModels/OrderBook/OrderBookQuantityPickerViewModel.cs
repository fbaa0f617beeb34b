/*
 * Holds five lot and five USDT quantity presets for the order book and keeps the chosen preset in
 * step with the shared OrderBookAdapter. Setting OrderBookTradeQuantities copies new models into
 * the item view models and reselects the first displayed item. Selection changes then refresh
 * every item's IsSelected flag and pass the chosen model to the adapter. The trading unit and the
 * editing flag are mirrored onto the adapter, and the constructor installs two commands on it so
 * that index picks and unit toggles from elsewhere reach this picker.
 */
using System.Windows.Input;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Preset;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.Presentation.Commands;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using JalbeDex.Presentation.ViewModels.Base;
using TradingUnitType = JalbeDex.ApplicationCore.Primitives.Enums.Trade.TradingUnitType;


namespace JalbeDex.Presentation.ViewModels.OrderBook;

public class OrderBookQuantityPickerViewModel : ViewModelBase
{
    /// <summary>
    /// Receives the current quantity model, trading unit and editing state, and holds the commands
    /// this picker installs.
    /// </summary>
    private readonly OrderBookAdapter _orderBookAdapter;
    private OrderBookQuantityViewModel _selectedQuantityViewModel;
    private bool _isQuantityPickerVisible;
    private bool _isEditing;
    private OrderBookTradeQuantities _orderBookTradeQuantities;
    /// <summary>
    /// The constructor fills both lists with five items each and the lists are never resized, so
    /// FillQuantityList can index 0 to 4 directly.
    /// </summary>
    private EnhancedObservableCollection<OrderBookQuantityViewModel> LotQuantityList { get; } = [];
    private EnhancedObservableCollection<OrderBookQuantityViewModel> FiatQuantityList { get; } = [];
    
    /// <summary>
    /// Computed, so it raises no change notice by itself; ChangeTradingUnitType announces it after
    /// flipping the unit.
    /// </summary>
    public EnhancedObservableCollection<OrderBookQuantityViewModel> DisplayedQuantityList => SelectedTradingUnitType == TradingUnitType.Usdt ? FiatQuantityList : LotQuantityList;

    

    public OrderBookQuantityViewModel SelectedQuantityViewModel
    {
        get => GetProperty(ref _selectedQuantityViewModel);
        set => SetNotNullableProperty(ref _selectedQuantityViewModel, value, SyncQuantityModels, nameof(SelectedQuantityViewModel));
    }
    /// <summary>
    /// Called from the selection setter and also directly by FillQuantityList. The flags on both
    /// lists are refreshed so that an item in the hidden list is never left marked as selected.
    /// </summary>
    private void SyncQuantityModels()
    {
        UpdateSelectionFlags();
        if (SelectedQuantityViewModel != null)
        {
            _orderBookAdapter.CurrentQuantityModel = SelectedQuantityViewModel?.QuantityModel;
        }
    }
    
    public bool IsQuantityPickerVisible
    {
        get => GetProperty(ref _isQuantityPickerVisible);
        set => SetProperty(ref _isQuantityPickerVisible, value,nameof(IsQuantityPickerVisible));
    }

    public TradingUnitType SelectedTradingUnitType
    {
        get => _orderBookAdapter.CurrentTradingUnitType;
        // The unit lives in the adapter's field rather than here. SelectedTradingUnitName is
        // announced as well because it is computed from that field.
        set => SetProperty(ref _orderBookAdapter.CurrentTradingUnitType, value, () => OnPropertyChanged(nameof(SelectedTradingUnitName)), nameof(SelectedTradingUnitType));
    }

    public string SelectedTradingUnitName => _orderBookAdapter.CurrentTradingUnitType == TradingUnitType.Usdt ? "USDT" : "Lot";
    

    public bool IsEditing
    {
        get => GetProperty(ref _isEditing);
        // Also copied to the adapter, so code that holds only the adapter can see that a preset is
        // being edited.
        set => SetProperty(ref _isEditing, value, () => _orderBookAdapter.IsEditingQuantity = value,nameof(IsEditing));
    }

    public ICommand ChangeTradingUnitType { get; }
    public ICommand DoubleClickedCommand { get; }
    public ICommand LostFocusCommand { get; }

    public OrderBookTradeQuantities OrderBookTradeQuantities
    {
        get => _orderBookTradeQuantities;
        set => SetProperty(ref _orderBookTradeQuantities, value, () => FillQuantityList(value), nameof(OrderBookTradeQuantities));
    }
    /// <summary>
    /// A null value is ignored and the old models stay in place.
    /// </summary>
    private void FillQuantityList(OrderBookTradeQuantities tradeQuantities)
    {
        if(tradeQuantities == null)
            return;
        
        LotQuantityList[0].ChangeQuantityModel(tradeQuantities.LotQuantityModel1);
        LotQuantityList[1].ChangeQuantityModel(tradeQuantities.LotQuantityModel2);
        LotQuantityList[2].ChangeQuantityModel(tradeQuantities.LotQuantityModel3);
        LotQuantityList[3].ChangeQuantityModel(tradeQuantities.LotQuantityModel4);
        LotQuantityList[4].ChangeQuantityModel(tradeQuantities.LotQuantityModel5);
        
        FiatQuantityList[0].ChangeQuantityModel(tradeQuantities.FiatQuantityModel1);
        FiatQuantityList[1].ChangeQuantityModel(tradeQuantities.FiatQuantityModel2);
        FiatQuantityList[2].ChangeQuantityModel(tradeQuantities.FiatQuantityModel3);
        FiatQuantityList[3].ChangeQuantityModel(tradeQuantities.FiatQuantityModel4);
        FiatQuantityList[4].ChangeQuantityModel(tradeQuantities.FiatQuantityModel5);
        
        
        // Setting the item that is already selected may not run the setter's callback, so the sync
        // is called directly to hand the freshly filled model to the adapter.
        if(SelectedQuantityViewModel == DisplayedQuantityList[0])
        {
            SyncQuantityModels();
        }
        else
        {
            SelectedQuantityViewModel = DisplayedQuantityList[0];
        }
    }

    private void UpdateSelectionFlags()
    {
        foreach (var qty in LotQuantityList)
        {
            qty.IsSelected = (qty == _selectedQuantityViewModel);
        }
        foreach (var qty in FiatQuantityList)
        {
            qty.IsSelected = (qty == _selectedQuantityViewModel);
        }
    }

    public OrderBookQuantityPickerViewModel(OrderBookAdapter orderBookAdapter)
    {
        _orderBookAdapter = orderBookAdapter;
        _orderBookAdapter.ChangeTradeQuantityCommand = new RelayCommand(eventObject =>
        {
            // Expects a zero-based preset index as an int and ignores anything else. Requests that
            // arrive while a preset is being edited are ignored too.
            if (eventObject is not int i)
                return;
            
            if (IsEditing)
                return;
            
            // Drops indexes past the end. For example, index 5 with five items fails the check.
            if (DisplayedQuantityList.Count < i + 1)
                return;
            
            SelectedQuantityViewModel = DisplayedQuantityList[i];
        });
            
        
        ChangeTradingUnitType = new RelayCommand(eventObject =>
        {
            if (SelectedTradingUnitType == TradingUnitType.Usdt)
            {
                SelectedTradingUnitType = TradingUnitType.Lot;
            }
            else
            {
                SelectedTradingUnitType = TradingUnitType.Usdt;
            }
            
            // Announced by hand because the displayed list depends on the unit. The first preset
            // of the new unit is then selected; switching to USDT, for example, selects
            // FiatQuantityList[0].
            OnPropertyChanged(nameof(DisplayedQuantityList));
                
            if (DisplayedQuantityList.FirstOrDefault() is {} quantity)
            {
                SelectedQuantityViewModel =quantity;
            }
        });
        
        DoubleClickedCommand = new RelayCommand(eventObject =>
        {
            IsEditing = true;
        });

        LostFocusCommand = new RelayCommand(eventObject =>
        {
            IsEditing = false;
        });
            
        
        // Lets the adapter's owner toggle the unit through the same path as the picker's own
        // command.
        _orderBookAdapter.ToggleTradingUnitTypeCommand = new RelayCommand(eventObject => {
            ChangeTradingUnitType.Execute(null);
        });
        
        // Each item gets this picker as its parent so that its quantity changes can end editing
        // mode. Items hold no model until OrderBookTradeQuantities is set.
        LotQuantityList.InitializeRange(Enumerable.Range(0, 5).Select(_ => new OrderBookQuantityViewModel(this)));
        FiatQuantityList.InitializeRange(Enumerable.Range(0, 5).Select(_ => new OrderBookQuantityViewModel(this)));
    }

    /// <summary>
    /// Detaches every item in both lists from its model's change event.
    /// </summary>
    public override void Dispose()
    {
        foreach (OrderBookQuantityViewModel element in LotQuantityList)
        {
            element.Dispose();
            
        }
        foreach (OrderBookQuantityViewModel element in FiatQuantityList)
        {
            element.Dispose();
        }
    }
}
