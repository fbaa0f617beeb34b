/*
 * Drop-down menu whose part close handler override is empty, so no close handler gets attached to
 * any part element.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using JalbeDex.Presentation.ViewModels.Base;

namespace JalbeDex.Presentation.Controls.Overlay;

public class StableDropDownMenu : DropdownMenu
{
    // 避免根據特定控制項與其事件方法控制彈出的關閉行為 (第三方框架不一定會對外部元素綁定關閉事件行為) (因此當彈出元素為UserControl和Element時，哪個先注冊，彈出內容就會如何關閉)
    // 將將關閉事件與命令綁定方法注冊改為手動觸發。
    protected override void RegisterPartCloseHandler(FrameworkElement element) { }
}
