/*
 * Reusable field for a configuration page that exposes a field name and arbitrary inner content as
 * dependency properties for XAML to bind and place.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalbeDex.Presentation.Controls.Configuration;

/// <summary>
/// Interaction logic for SimpleConfigurationField.xaml
/// </summary>
public partial class SimpleConfigurationField : UserControl
{
    public SimpleConfigurationField()
    {
        InitializeComponent();
    }
    
    /// <summary>
    /// Typed as object with a null default, so any element or value can be placed inside.
    /// </summary>
    public static readonly DependencyProperty InnerContentProperty =
        DependencyProperty.Register(nameof(InnerContent), typeof(object), typeof(SimpleConfigurationField),
                                    new PropertyMetadata(null));

    /// <summary>
    /// Registered under the name FieldName, which is the name bindings and the FieldName wrapper
    /// use.
    /// </summary>
    public static readonly DependencyProperty AdditionalStringProperty =
        DependencyProperty.Register(nameof(FieldName), typeof(string), typeof(SimpleConfigurationField),
                                    new PropertyMetadata(string.Empty));

    public object InnerContent
    {
        get => GetValue(InnerContentProperty);
        set => SetValue(InnerContentProperty, value);
    }

    public string FieldName
    {
        get => (string)GetValue(AdditionalStringProperty);
        set => SetValue(AdditionalStringProperty, value);
    }
}
