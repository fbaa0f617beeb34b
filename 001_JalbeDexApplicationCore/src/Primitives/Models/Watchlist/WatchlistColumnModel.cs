/*
 * A selectable watchlist column whose display name is looked up from the localizer by its column
 * type. Selection can change in two ways: the IsSelected setter notifies listeners and also raises
 * OnSelectionChanged, while SetSelection only raises the property-change notification.
 */
using System;
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;
using JalbeDex.ApplicationCore.Utilities.Mappings;

#pragma warning disable MA0048 // Имя файла должно совпадать с именем первого класса верхнего уровня в нем.
namespace JalbeDex.ApplicationCore.Primitives.Models.Watchlist;

public class WatchlistColumnModel(WatchlistColumn type) : DynamicLocalizedNotifyPropertyChangedBase
{
    private bool _isSelected;

    public WatchlistColumn Type { get; set; } = type;

    public bool IsSelected
    {
        get => _isSelected;
        // RaiseSelectionChanged is handed to SetProperty as a callback, so OnSelectionChanged is
        // tied to this setter and not to SetSelection.
        set => SetProperty(ref _isSelected, value, RaiseSelectionChanged);
    }

    /// <summary>
    /// Changes the selection without invoking OnSelectionChanged. It notifies IsSelected only when
    /// the value actually differs.
    /// </summary>
    public void SetSelection(bool isSelected)
    {
        if (isSelected != _isSelected)
        {
            _isSelected = isSelected;
            OnPropertyChanged(nameof(IsSelected));
        }
    }

    [LocalizedProperty]
    public string Name => L[TranslationKeyMapper.WatchlistColumnTranslations[Type]];
    public event Action<WatchlistColumnModel>? OnSelectionChanged;

    private void RaiseSelectionChanged()
    {
        OnSelectionChanged?.Invoke(this);
    }
}
#pragma warning restore MA0048 // Имя файла должно совпадать с именем первого класса верхнего уровня в нем.
