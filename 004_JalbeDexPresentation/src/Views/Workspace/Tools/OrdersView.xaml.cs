using System.Windows.Controls;

namespace JalbeDex.Presentation.Views.Workspace.Tools
{
	/// <summary>
	/// Логика взаимодействия для OrdersView.xaml
	/// </summary>
	public partial class OrdersView : UserControl
	{
		public OrdersView()
		{
			InitializeComponent();
		}
	}
}
