/*
 * Reports whether keyboard focus lies inside a PairOverlayMenuContent by walking up from the
 * focused element. Visual and Visual3D nodes step to their visual parent, and other nodes step to
 * their logical parent. No focused element gives false.
 */
using System.Windows;
using System.Windows.Input;
using JalbeDex.Presentation.Controls.Overlay;

namespace JalbeDex.Presentation.Windows.Helpers;

public static class SymbolSearchFocusHelper
{
    public static bool IsFocusInSymbolSearchOverlay()
    {
        var focused = Keyboard.FocusedElement as DependencyObject;
        while (focused != null)
        {
            if (focused is PairOverlayMenuContent)
                return true;
            focused = focused is System.Windows.Media.Visual || focused is System.Windows.Media.Media3D.Visual3D
                ? System.Windows.Media.VisualTreeHelper.GetParent(focused)
                : LogicalTreeHelper.GetParent(focused);
        }
        return false;
    }
}
