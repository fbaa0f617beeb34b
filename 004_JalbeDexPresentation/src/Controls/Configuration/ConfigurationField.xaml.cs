/*
 * Labelled configuration row: FieldName supplies the label text and InnerContent holds the editor
 * element or value shown with it, both exposed as dependency properties for XAML binding.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalbeDex.Presentation.Controls.Configuration;

public partial class ConfigurationField : UserControl
{
    public static readonly DependencyProperty InnerContentProperty = DependencyProperty.Register(
        nameof(InnerContent), typeof(object), typeof(ConfigurationField), new PropertyMetadata(null));

    /// <summary>
    /// Registered under the name FieldName, so bindings and styles refer to FieldName; the default
    /// is an empty string rather than null.
    /// </summary>
    public static readonly DependencyProperty AdditionalStringProperty = DependencyProperty.Register(
        nameof(FieldName), typeof(string), typeof(ConfigurationField), new PropertyMetadata(string.Empty));
    
    public object? InnerContent
    {
        get => GetValue(InnerContentProperty);
        set =>  SetValue(InnerContentProperty, value); 
    }
    
    public string FieldName
    {
        get => (string)GetValue(AdditionalStringProperty);
        set =>  SetValue(AdditionalStringProperty, value); 
    }
    
    public ConfigurationField()
    {
        InitializeComponent();
    }
}
