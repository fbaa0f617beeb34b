/*
 * Holds the open or closed state of a popup menu together with the view model that owns it, and
 * raises a change notification only when that state actually flips.
 */
namespace JalbeDex.Presentation.ViewModels.Base;

public class DropdownMenuViewModel : ViewModelBase
{
    public DropdownMenuViewModel(ViewModelBase parentViewModel)
    {
        ParentViewModel = parentViewModel;
    }

    public ViewModelBase ParentViewModel { get; private set; }

    private bool _popupState;

    public bool PopupState
    {
        get => _popupState;
        set
        {
            if (_popupState != value)
            {
                _popupState = value;
                OnPropertyChanged(nameof(PopupState));
            }
        }
    }
}
