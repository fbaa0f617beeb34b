/*
 * A code-behind for the multi-select overlay menu that only exposes an ItemsSource dependency
 * property for its XAML to bind to.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace JalbeDex.Presentation.Controls.Overlay
{
    public partial class MultiSelectOverlayMenuContent : UserControl
    {
        public MultiSelectOverlayMenuContent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to null, and no change callback is registered.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(MultiSelectOverlayMenuContent), new PropertyMetadata(default));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }
    }
}
