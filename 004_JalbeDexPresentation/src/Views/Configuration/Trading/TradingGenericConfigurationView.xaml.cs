/*
 * Code-behind whose constructor only loads the control's markup-defined content.
 */
using System.Windows.Controls;

namespace JalbeDex.Presentation.Views.Configuration.Trading;

public partial class TradingGenericConfigurationView : UserControl
{
    public TradingGenericConfigurationView()
    {
        this.InitializeComponent();
    }
}
