using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace JalbeDex.Presentation.Controls.Animations;

/// <summary>
/// Three dots that pulse one after another while a view is loading; the views show or hide it.
/// </summary>
public class LoadingIndicator : ContentControl
{
    public LoadingIndicator()
    {
        HorizontalAlignment = HorizontalAlignment.Center;
        VerticalAlignment = VerticalAlignment.Center;
        IsHitTestVisible = false;

        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        for (int i = 0; i < 3; i++)
        {
            var dot = new Ellipse { Width = 8, Height = 8, Margin = new Thickness(3), Fill = Brushes.Gray };
            var pulse = new DoubleAnimation(1, 0.2, TimeSpan.FromMilliseconds(450))
            {
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
                BeginTime = TimeSpan.FromMilliseconds(150 * i)
            };
            dot.BeginAnimation(OpacityProperty, pulse);
            panel.Children.Add(dot);
        }

        Content = panel;
    }
}
