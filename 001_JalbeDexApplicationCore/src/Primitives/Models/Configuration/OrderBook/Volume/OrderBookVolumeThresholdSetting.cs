/*
 * Holds the per-threshold overrides for the input mode and for percent, dollar and lot values.
 * Null in any of them means no override is set. Every setter also raises change notifications for
 * HasValueOverride and HasModeOverride, so bindings to those computed flags update. The Reset
 * methods clear overrides by assigning null through the setters, so those notifications fire as
 * well.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Volume;

public class OrderBookVolumeThresholdSetting : NotifyPropertyChangedBase
{
    private OrderBookVolumeInputMode? _inputMode;
    private decimal? _percent;
    private decimal? _dollar;
    private decimal? _lot;

    public OrderBookVolumeInputMode? InputMode
    {
        get => _inputMode;
        set => SetProperty(ref _inputMode, value, RaiseInheritanceStateChanged);
    }

    public decimal? Percent
    {
        get => _percent;
        set => SetProperty(ref _percent, value, RaiseInheritanceStateChanged);
    }

    public decimal? Dollar
    {
        get => _dollar;
        set => SetProperty(ref _dollar, value, RaiseInheritanceStateChanged);
    }

    public decimal? Lot
    {
        get => _lot;
        set => SetProperty(ref _lot, value, RaiseInheritanceStateChanged);
    }

    /// <summary>
    /// True as soon as any one of the three values is non-null, even if the other two are null.
    /// </summary>
    public bool HasValueOverride => Percent.HasValue || Dollar.HasValue || Lot.HasValue;
    public bool HasModeOverride => InputMode.HasValue;

    /// <summary>
    /// Both flags are raised on every change, even when only one of them could have changed.
    /// </summary>
    private void RaiseInheritanceStateChanged()
    {
        OnPropertyChanged(nameof(HasValueOverride));
        OnPropertyChanged(nameof(HasModeOverride));
    }

    public void ResetValue()
    {
        Percent = null;
        Dollar = null;
        Lot = null;
    }

    public void ResetMode()
    {
        InputMode = null;
    }

    /// <summary>
    /// Clears the mode and all three values through their setters, so both override flags end up
    /// false.
    /// </summary>
    public void ResetAll()
    {
        InputMode = null;
        Percent = null;
        Dollar = null;
        Lot = null;
    }
}
