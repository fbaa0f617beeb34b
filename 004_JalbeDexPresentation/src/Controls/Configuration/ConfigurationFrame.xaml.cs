/*
 * Framed configuration section: HeaderName holds the header text and InnerContent the content
 * placed inside the frame, both as dependency properties that XAML can bind.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalbeDex.Presentation.Controls.Configuration;

public partial class ConfigurationFrame : UserControl
{
    public static readonly DependencyProperty InnerContentProperty = DependencyProperty.Register(
        nameof(InnerContent), typeof(object), typeof(ConfigurationFrame), new PropertyMetadata(null));
    
    public static readonly DependencyProperty AdditionalStringProperty = DependencyProperty.Register(
        nameof(HeaderName), typeof(string), typeof(ConfigurationFrame), new PropertyMetadata(string.Empty));
    
    public object? InnerContent
    {
        get => GetValue(InnerContentProperty);
        set =>  SetValue(InnerContentProperty, value); 
    }
    
    /// <summary>
    /// WPF bindings call SetValue on AdditionalStringProperty directly, so logic added to this
    /// accessor would not run for bound values.
    /// </summary>
    public string HeaderName
    {
        get => (string)GetValue(AdditionalStringProperty);
        set =>  SetValue(AdditionalStringProperty, value); 
    }
    
    public ConfigurationFrame()
    {
        InitializeComponent();
    }
}
