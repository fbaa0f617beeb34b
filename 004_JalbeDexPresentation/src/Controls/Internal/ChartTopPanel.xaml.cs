using System.Windows.Controls;

namespace JalbeDex.Presentation.Controls.Internal;

/// <summary>
/// 차트 화면의 상단 패널을 표시하는 사용자 정의 컨트롤입니다.
/// </summary>
public partial class ChartTopPanel : UserControl
{
    /// <summary>
    /// Widths at or below this value hide the interval button text. Wider panels show it.
    /// </summary>
    private const int CollapsedWidth = 500; // 버튼 텍스트가 표시되는 최소 너비

    /// <summary>
    /// Tracks the current state so SetIsTextVisible is called only when the width crosses the
    /// threshold, not on every resize.
    /// </summary>
    private bool _isButtonsTextVisible;

    /// <summary>
    /// ChartTopPanel 인스턴스를 초기화합니다.
    /// </summary>
    public ChartTopPanel()
    {
        InitializeComponent();

        _isButtonsTextVisible = true;
        SizeChanged += (sender, args) =>
        {
            // Height-only changes cannot cross the width threshold.
            if (!args.WidthChanged)
                return;

            if (args.NewSize.Width <= CollapsedWidth && _isButtonsTextVisible)
            {
                _isButtonsTextVisible = false;
                Extensions.SetIsTextVisible(IntervalsOverlayMenu, false);
            }
            else if (args.NewSize.Width > CollapsedWidth && !_isButtonsTextVisible)
            {
                _isButtonsTextVisible = true;
                Extensions.SetIsTextVisible(IntervalsOverlayMenu, true);
            }
        };
    }
}
