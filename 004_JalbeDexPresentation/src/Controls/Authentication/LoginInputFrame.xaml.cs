/*
 * Code-behind for an authentication input control with a text input, a password box and a hint
 * text block. It exposes bindable dependency properties for a password flag, watermark, command
 * parameter, entered text and warning text. It hides the hint while the text box has focus and
 * shows it again when focus leaves. Each password edit is copied into Text, because
 * PasswordBox.Password is not a dependency property and cannot be bound directly.
 */
#nullable disable
using System.Windows;
using System.Windows.Controls;


namespace JalbeDex.Presentation.Controls.Authentication;

public partial class LoginInputFrame
{
    /// <summary>
    /// Defaults to false; the other string properties of this control default to null.
    /// </summary>
    public static readonly DependencyProperty IsPasswordProperty = DependencyProperty.Register(f.ua.걻(), typeof(bool), typeof(LoginInputFrame), new PropertyMetadata(false));
    public bool IsPassword
    {
        get => (bool)GetValue(IsPasswordProperty);
        set => SetValue(IsPasswordProperty, value);
    }

    public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(f.ua.겖(), typeof(string), typeof(LoginInputFrame), new PropertyMetadata(null));
    public string Watermark
    {
        get => (string)GetValue(WatermarkProperty);
        set => SetValue(WatermarkProperty, value);
    }

    public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(f.ua.겟겗(), typeof(string), typeof(LoginInputFrame), new PropertyMetadata(null));
    public string CommandParameter
    {
        get => (string)GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(f.ua.겟걀(), typeof(string), typeof(LoginInputFrame), new PropertyMetadata(null));
    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public static readonly DependencyProperty WarningTextProperty = DependencyProperty.Register(f.ua.겟건(), typeof(string), typeof(LoginInputFrame), new PropertyMetadata(null));

    public string WarningText
    {
        get => (string)GetValue(WarningTextProperty);
        set => SetValue(WarningTextProperty, value);
    }

    /// <summary>
    /// Computed on each read and backed by no dependency property of its own, so it raises no
    /// change notification; it is true exactly when WarningText is neither null nor empty.
    /// </summary>
    public bool IsWarning => !string.IsNullOrEmpty((string)GetValue(WarningTextProperty));

    public LoginInputFrame()
    {
        InitializeComponent();
    }

    private void TextBox_GotFocus(object a, RoutedEventArgs b)
    {
        // Hidden rather than Collapsed keeps the hint's layout space, so the frame does not resize
        // when it gains focus.
        HintTextBlock.Visibility = Visibility.Hidden;
    }

    private void TextBox_LostFocus(object a, RoutedEventArgs b)
    {
        // The hint returns on every focus loss; this handler does not look at whether text was
        // entered.
        HintTextBlock.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Hands the typed password to Text, which the views bind to their view models.
    /// </summary>
    private void PasswordBox_PasswordChanged(object a, RoutedEventArgs b)
    {
        Text = PasswordBox.Password;
    }
}
