/*
 * Wraps one preset QuantityModel for the picker and carries its selected flag. It listens to the
 * model so that a change to its Quantity turns off the parent picker's editing mode.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Preset;
using JalbeDex.Presentation.ViewModels.Base;
using QuantityModel = JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Preset.QuantityModel;


namespace JalbeDex.Presentation.ViewModels.OrderBook;

public class OrderBookQuantityViewModel : ViewModelBase
{
    private QuantityModel _quantityModel;
    private bool _isSelected;

    public OrderBookQuantityPickerViewModel Parent { get; private set; } 
    
    public QuantityModel QuantityModel
    {
        get => _quantityModel;
        private set => SetProperty(ref _quantityModel, value);
    }

    public OrderBookQuantityViewModel(OrderBookQuantityPickerViewModel parent)
    {
        Parent = parent;
    }

    /// <summary>
    /// A changed quantity value ends editing; changes to other properties are ignored.
    /// </summary>
    private void QuantityModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if(e.PropertyName == nameof(QuantityModel.Quantity)) 
            Parent!.IsEditing = false;   
    }
    
    /// <summary>
    /// Unhooks the old model before hooking the new one. The removal right before adding keeps a
    /// single subscription when the same model is passed in again.
    /// </summary>
    public void ChangeQuantityModel(QuantityModel quantityModel)
    {
        if (QuantityModel != null) 
            QuantityModel.PropertyChanged -= QuantityModel_PropertyChanged;
        
        QuantityModel = quantityModel;
        QuantityModel.PropertyChanged -= QuantityModel_PropertyChanged;
        QuantityModel.PropertyChanged += QuantityModel_PropertyChanged;
    }

    public bool IsSelected
    {
        get => GetProperty(ref _isSelected);
        set => SetProperty(ref _isSelected, value);
    }

    /// <summary>
    /// Only the model's event handler is released; the parent reference is kept.
    /// </summary>
    public override void Dispose()
    {
        if (QuantityModel != null)
        {
            QuantityModel.PropertyChanged -= QuantityModel_PropertyChanged;
        }
    }
}
