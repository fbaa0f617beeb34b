/*
 * Code-behind that only loads the control's markup-defined content on construction.
 */
using System.Windows.Controls;

namespace JalbeDex.Presentation.Views.Configuration;

public partial class ConfigurationView : UserControl
{
    public ConfigurationView()
    {
        this.InitializeComponent();
    }
}
