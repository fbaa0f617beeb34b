using System.Windows.Controls;

namespace JalbeDex.Presentation.Controls.Internal;

/// <summary>
/// 스크리너 화면 상단 패널을 표시하는 사용자 정의 컨트롤입니다.
/// </summary>
public partial class ScreenerTopPanel : UserControl
{
    /// <summary>
    /// ScreenerTopPanel 인스턴스를 초기화합니다.
    /// </summary>
    public ScreenerTopPanel()
    {
        // The panel has no behaviour beyond its markup.
        InitializeComponent();
    }
}
