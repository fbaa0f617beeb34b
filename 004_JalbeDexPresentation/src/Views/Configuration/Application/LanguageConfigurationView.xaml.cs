/*
 * Code-behind for a WPF user control that only loads its XAML layout.
 */
using System.Windows.Controls;
namespace JalbeDex.Presentation.Views.Configuration.Application
{
	public partial class LanguageConfigurationView : UserControl
	{
		public LanguageConfigurationView()
		{
			InitializeComponent();
		}
	}
}
