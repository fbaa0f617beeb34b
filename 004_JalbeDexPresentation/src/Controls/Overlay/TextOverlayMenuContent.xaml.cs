/*
 * Code-behind for a text overlay whose search box gets focus 20 ms after each load and again
 * whenever the pointer leaves the control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace JalbeDex.Presentation.Controls.Overlay;

/// <summary>
/// Interaction logic for TextOverlayMenuContent.xaml
/// </summary>
public partial class TextOverlayMenuContent : UserControl
{
    private readonly DispatcherTimer _focusTimer;

    public TextOverlayMenuContent()
    {
        InitializeComponent();
        // One-shot: the tick stops the timer before focusing, so the box is focused once per load.
        _focusTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(20) };
        _focusTimer.Tick += (s, args) =>
        {
            _focusTimer.Stop();
            SearchTextBox.Focus();
        };
        this.Loaded += OnLoaded;
        this.Unloaded += OnUnloaded;
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        base.OnMouseLeave(e);
        SearchTextBox.Focus();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        SearchTextBox.Text = string.Empty;
        _focusTimer.Start();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Stopping here keeps a pending tick from focusing the box after the control has unloaded.
        _focusTimer.Stop();
    }
}
