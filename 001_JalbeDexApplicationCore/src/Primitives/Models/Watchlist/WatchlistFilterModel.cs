/*
 * Models one selectable watchlist filter tag with a localized name and paywall details. The
 * IsSelected setter goes through the base SetProperty with a hook that calls the
 * OnSelectionChanged handlers. SetSelection updates the same field but raises only the IsSelected
 * notification. The event keeps its handlers in a lock-free backing delegate.
 */
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Paywall;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Primitives.Models.Watchlist;

public class WatchlistFilterModel : DynamicLocalizedNotifyPropertyChangedBase, IPaidFeature
{
    private WatchlistFilterTag type;
    private bool isSelected;
    private Action<WatchlistFilterModel>? onSelectionChanged;
    
    private readonly IPaywall paywall;

    /// <summary>
    /// Type is a plain field, so assigning it raises no notification and a bound Name is not
    /// refreshed here.
    /// </summary>
    public WatchlistFilterTag Type { 
        get => type;
        set => type = value;
    }

    public bool IsSelected
    {
        get => isSelected;
        set
        {
            SetProperty(ref isSelected, value, 
                OnSelectionChangeHook);
        }
    }

    public void SetSelection(bool isSelected)
    {
        // Returns early when the value is unchanged, and unlike the IsSelected setter it never
        // calls the selection handlers.
        if (isSelected == this.isSelected)
            return;
        
        this.isSelected = isSelected;
        OnPropertyChanged(nameof(IsSelected));
    }

    [LocalizedProperty]
    public string Name => L[TranslationKeyMapper.WatchlistFilterTagsTranslations[Type]];

    public WatchlistFilterModel(WatchlistFilterTag type, IPaywall paywall)
    {
        Type = type;
        this.paywall = paywall;
    }
    
    public event Action<WatchlistFilterModel> OnSelectionChanged
    {
        add
        {
            Action<WatchlistFilterModel>? initialValue = onSelectionChanged;
            Action<WatchlistFilterModel>? comparand;
            do
            {
                comparand = initialValue;
                
                Action<WatchlistFilterModel>? newValue = (Action<WatchlistFilterModel>?)Delegate.Combine(comparand, value);
                
                // If another thread replaced the delegate after it was read, CompareExchange
                // returns that newer value, which differs from comparand, so the combine is
                // retried on it and no handler is lost.
                initialValue = Interlocked.CompareExchange(ref onSelectionChanged, newValue, comparand);
            }
            while (initialValue != comparand);
        }
        remove
        {
            Action<WatchlistFilterModel>? initialValue = onSelectionChanged;
            Action<WatchlistFilterModel>? comparand;
            do
            {
                comparand = initialValue;
                
                // Removing a handler that was never added leaves the delegate unchanged, and
                // removing the last one yields null.
                Action<WatchlistFilterModel>? newValue = (Action<WatchlistFilterModel>?)Delegate.Remove(comparand, value);
                
                initialValue = Interlocked.CompareExchange(ref onSelectionChanged, newValue, comparand);
            }
            while (initialValue != comparand);
        }
    }

    private void OnSelectionChangeHook()
    {
        // The null-conditional reads the field once, so the check and the call use the same
        // delegate.
        onSelectionChanged?.Invoke(this);
    }

    public required bool IsPaidFeature { get; init; }
    public IPaywall Paywall => paywall;
}
