/*
 * Code-behind for the pair overlay's filters panel; it only loads its XAML.
 */
using System.Windows.Controls;

namespace JalbeDex.Presentation.Controls.Overlay;

public partial class PairOverlayMenuFilters : UserControl
{
    #region Constructors

    public PairOverlayMenuFilters()
    {
        InitializeComponent();
    }

    #endregion
}
