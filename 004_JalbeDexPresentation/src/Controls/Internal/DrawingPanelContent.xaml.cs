using JalbeDex.Presentation.ViewModels.Main;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace JalbeDex.Presentation.Controls.Internal;

/// <summary>
/// 그리기 패널의 콘텐츠 컨트롤 (TradingView 스타일 문맥 메뉴).
/// </summary>
public partial class DrawingPanelContent : UserControl
{
    /// <summary>
    /// 부모 Popup 참조 (뷰모델에 전달됨)
    /// </summary>
    public static readonly System.Windows.DependencyProperty PopupControlProperty = System.Windows.DependencyProperty.Register(
        nameof(PopupControl), typeof(System.Windows.Controls.Primitives.Popup), typeof(DrawingPanelContent));

    public DrawingPanelContent()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The view model is updated only when this setter runs from code. XAML and bindings call
    /// SetValue directly and skip it.
    /// </summary>
    public Popup PopupControl
    {
        get { return (Popup)GetValue(PopupControlProperty); }
        set
        {
            SetValue(PopupControlProperty, value);
            ((DrawingPanelViewModel)DataContext).Popup = value;
        }
    }
}
