/*
 * Two-column layout host for a configuration row. The left and right content properties are object
 * dependency properties with null defaults, so any element or data object can be placed in either
 * column and bound from XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalbeDex.Presentation.Controls.Configuration
{
    public partial class BaseConfigurationField : UserControl
    {
        /// <summary>
        /// Defaults to null, so the column stays empty until content is assigned.
        /// </summary>
        public static readonly DependencyProperty LeftColumnContentProperty = DependencyProperty.Register(
            nameof(LeftColumnContent), typeof(object), typeof(BaseConfigurationField), new PropertyMetadata(null));

        public static readonly DependencyProperty RightColumnContentProperty = DependencyProperty.Register(
            nameof(RightColumnContent), typeof(object), typeof(BaseConfigurationField), new PropertyMetadata(null));

        public object LeftColumnContent
        { 
            get => GetValue(LeftColumnContentProperty);
            set => SetValue(LeftColumnContentProperty, value);
        }
        
        public object RightColumnContent
        {
            get => GetValue(RightColumnContentProperty);
            set => SetValue(RightColumnContentProperty, value);
        }
        
        public BaseConfigurationField()
        {
            InitializeComponent();
        }
    }
}
