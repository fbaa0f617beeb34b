/*
 * Code-behind that only loads the widget's XAML-defined content.
 */
using System.Windows.Controls;

namespace JalbeDex.Presentation.Controls.Widgets;

public partial class SessionStatusWidget : UserControl
{
    public SessionStatusWidget()
    {
        this.InitializeComponent();
    }
}
