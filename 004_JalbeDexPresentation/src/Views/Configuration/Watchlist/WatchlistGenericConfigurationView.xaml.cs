/*
 * Code-behind whose constructor only loads the control's markup-defined content.
 */
using System.Windows.Controls;

namespace JalbeDex.Presentation.Views.Configuration.Watchlist;

public partial class WatchlistGenericConfigurationView : UserControl
{
    public WatchlistGenericConfigurationView()
    {
        this.InitializeComponent();
    }
}
