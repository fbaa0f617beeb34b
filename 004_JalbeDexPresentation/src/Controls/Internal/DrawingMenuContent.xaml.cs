using System.Windows.Controls;

namespace JalbeDex.Presentation.Controls.Internal;

/// <summary>
/// 차트 위 우클릭 문맥 메뉴(Drawing) 위에 펼쳐지는 도구 리소스 패널입니다.
/// </summary>
public partial class DrawingMenuContent : UserControl
{
    /// <summary>
    /// Hosts the drawing tool resources shown above the context menu.
    /// </summary>
    public DrawingMenuContent()
    {
        InitializeComponent();
    }
}
