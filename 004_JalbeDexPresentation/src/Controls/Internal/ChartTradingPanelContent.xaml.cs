/*
 * Hosts the trading panel markup and commits the leverage value to ChartTradingPanelViewModel when
 * slider interaction finishes.
 */
using JalbeDex.Presentation.ViewModels.Main;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalbeDex.Presentation.Controls.Internal;

/// <summary>
/// 거래 패널(주문 패널)의 콘텐츠를 나타내는 사용자 정의 컨트롤입니다.
/// </summary>
public partial class ChartTradingPanelContent : UserControl
{
    /// <summary>
    /// ChartTradingPanelContent 인스턴스를 초기화합니다.
    /// </summary>
    public ChartTradingPanelContent()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Committing only when the drag ends, or on KeyUp for keyboard changes, avoids a commit for
    /// each intermediate slider value; with any other DataContext type nothing happens.
    /// </summary>
    private void OnLeverageSliderDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
    {
        if (DataContext is ChartTradingPanelViewModel vm)
            vm.CommitLeverage();
    }

    private void OnLeverageSliderKeyUp(object sender, KeyEventArgs e)
    {
        if (DataContext is ChartTradingPanelViewModel vm)
            vm.CommitLeverage();
    }
}
