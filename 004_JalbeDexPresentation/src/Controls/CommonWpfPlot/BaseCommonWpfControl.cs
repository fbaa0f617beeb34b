/*
 * UserControl base that turns off automation peer creation and takes over Tab, Up, Down and Alt
 * keys in the preview stage. It also takes over any key pressed while Alt is held. For those keys
 * it marks the preview event handled and raises a new KeyDown or KeyUp with the real key, both
 * through the base handler and on the element that first received it.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalbeDex.Presentation.Controls.CommonWpfPlot;

public class BaseCommonWpfControl : UserControl
{
    /// <summary>
    /// Becomes true when a key is seen while the Alt modifier is down, so the next ordinary key is
    /// also checked and re-raised if Alt is still held.
    /// </summary>
    private bool _altGrIgnoreFlag;
    
    protected override AutomationPeer OnCreateAutomationPeer()
    {
        return null!;
    }
    
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        base.OnPreviewKeyDown(e);
        
        // Keys pressed with Alt arrive as Key.System with the real key in SystemKey, so they are
        // unwrapped before the checks and the re-raised event.
        var key = e.Key is Key.System ? e.SystemKey : e.Key;
        
        var isSpecialKey = key is Key.Tab or Key.Up or Key.Down or Key.LeftAlt or Key.RightAlt;
        
        if (!isSpecialKey && !_altGrIgnoreFlag)
            return;
        
        // Recomputed for each handled key: after Alt is released, the next ordinary key clears the
        // flag and passes through untouched.
        _altGrIgnoreFlag = (Keyboard.Modifiers & ModifierKeys.Alt) != 0;

        if (!isSpecialKey && !_altGrIgnoreFlag)
            return;
        
        e.Handled = true;
        var keyArgs3 = new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, key)
        {
            RoutedEvent = Keyboard.KeyDownEvent
        };
        base.OnKeyDown(keyArgs3);
        // When the original source is not a UIElement, only the direct base call runs.
        if (e.OriginalSource is not UIElement yetAnotherSource)
        {
            return;
        }
        
        yetAnotherSource.RaiseEvent(keyArgs3);
    }

    protected override void OnPreviewKeyUp(KeyEventArgs e)
    {
        base.OnPreviewKeyUp(e);
        
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        
        var isSpecialKey = key is Key.Tab or Key.Up or Key.Down or Key.LeftAlt or Key.RightAlt;
        
        if (!isSpecialKey && !_altGrIgnoreFlag)
            return;
        
        // The flag is shared with key-down handling, so releasing Alt itself, a special key, sets
        // it from the modifiers at that moment.
        _altGrIgnoreFlag = (Keyboard.Modifiers & ModifierKeys.Alt) != 0;

        if (!isSpecialKey && !_altGrIgnoreFlag)
            return;
        
        e.Handled = true;
        var keyArgs3 = new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, key)
        {
            RoutedEvent = Keyboard.KeyUpEvent
        };
        base.OnKeyUp(keyArgs3);
        if (e.OriginalSource is not UIElement yetAnotherSource)
        {
            return;
        }
        
        yetAnotherSource.RaiseEvent(keyArgs3);
    }
}
