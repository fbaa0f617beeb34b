/*
 * Holds the search box text and whether the symbol search is open, raising property change
 * notifications and passing SearchTextChanged, invoked with the new text, as the SetProperty
 * callback.
 */
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.Presentation.ViewModels.Base;

public class TextSearchHelper : NotifyPropertyChangedBase
{
    private string _searchText = string.Empty;
    private bool _isSymbolSearchOpened;

    public Action<string> SearchTextChanged;

    public bool IsSymbolSearchOpened
    {
        get => _isSymbolSearchOpened;
        set => SetProperty(ref _isSymbolSearchOpened, value);
    }

    public string SearchText
    {
        get => GetProperty(ref _searchText);
        set => SetProperty(ref _searchText, value, () => SearchTextChanged?.Invoke(value));
    }
}
