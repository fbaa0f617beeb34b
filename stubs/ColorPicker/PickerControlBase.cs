// Stand-in for the ColorPicker library's PickerControlBase (PixiEditor.ColorPicker, not served):
// a control holding the selected colour as a dependency property.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ColorPicker;

public abstract class PickerControlBase : UserControl
{
    public static readonly DependencyProperty SelectedColorProperty =
        DependencyProperty.Register(nameof(SelectedColor), typeof(Color), typeof(PickerControlBase),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, _) => ((PickerControlBase)d).OnSelectedColorChanged()));

    public Color SelectedColor
    {
        get => (Color)GetValue(SelectedColorProperty);
        set => SetValue(SelectedColorProperty, value);
    }

    protected virtual void OnSelectedColorChanged()
    {
    }
}
