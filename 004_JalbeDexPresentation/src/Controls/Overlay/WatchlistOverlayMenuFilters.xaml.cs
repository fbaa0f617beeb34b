/*
 * Code-behind for the watchlist overlay's filters panel; it only loads its XAML.
 */
using System.Windows.Controls;

namespace JalbeDex.Presentation.Controls.Overlay;

public partial class WatchlistOverlayMenuFilters : UserControl
{
    #region Constructors

    public WatchlistOverlayMenuFilters()
    {
        InitializeComponent();
    }

    #endregion
}
