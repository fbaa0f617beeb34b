/*
 * Code-behind that only loads this overlay control's XAML and has no logic of its own.
 */
using System.Windows.Controls;

namespace JalbeDex.Presentation.Controls.Overlay;

public partial class WatchlistOverlayMultiAdder : UserControl
{
    #region Constructors

    public WatchlistOverlayMultiAdder()
    {
        InitializeComponent();
    }

    #endregion
}
