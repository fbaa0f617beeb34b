/*
 * Shows a tab's content view model in its own window, with a draggable title bar and a close
 * button. SetHost attaches the tab and takes the DataContext from it, and the symbol text and
 * title then follow the selected currency pair. Closing disposes the host tab and clears the
 * DataContext. Once the native handle exists, DWM is asked for rounded corners.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.ViewModels.Main;
using Grid = System.Windows.Controls.Grid;
using TextBlock = System.Windows.Controls.TextBlock;

namespace JalbeDex.Presentation.Windows;

public partial class OrderBookChartWindow : Window
{
    /// <summary>
    /// Returns an HRESULT, which the caller discards, so if the call fails the window keeps its
    /// default corners.
    /// </summary>
    [DllImport("dwmapi.dll", PreserveSig = true)]
    private static extern int DwmSetWindowAttribute(
        nint hwnd,
        int attribute,
        ref int pvAttribute,
        int cbAttribute);

    private const int DWMWA_WINDOW_CORNER_PREFERENCE = 33;
    private const int DWMWCP_ROUND = 2;
    private InternalTabViewModel? _hostTab;

    public OrderBookChartWindow()
    {
        InitializeComponent();
    }

    public void SetHost(InternalTabViewModel hostTab)
    {
        _hostTab = hostTab;
        DataContext = hostTab.CurrentContentViewModel;
        UpdateSymbolText();
    }

    public void UpdatePair(CurrencyPair pair)
    {
        // If the DataContext is not an InstrumentViewModelBase, the pair is ignored and only the
        // text is refreshed.
        if (DataContext is InstrumentViewModelBase instrumentViewModel)
        {
            instrumentViewModel.SelectedCurrencyPair = pair;
        }
        UpdateSymbolText();
    }

    private void UpdateSymbolText()
    {
        // A null pair, or the shared CurrencyPairDefaults.Instance value, shows an empty symbol
        // and the title "Chart".
        if (DataContext is InstrumentViewModelBase instrumentViewModel &&
            instrumentViewModel.SelectedCurrencyPair is { } pair &&
            pair != CurrencyPairDefaults.Instance)
        {
            SymbolText.Text = pair.DisplaySymbol;
            Title = pair.DisplaySymbol;
        }
        else
        {
            SymbolText.Text = string.Empty;
            Title = "Chart";
        }
    }

    private void TitleBar_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left)
        {
            DragMove();
        }
    }

    private void CloseButton_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Window_OnClosed(object? sender, EventArgs e)
    {
        // The host tab is disposed together with this window, and both references are dropped so
        // nothing keeps the content alive.
        _hostTab?.Dispose();
        _hostTab = null;
        DataContext = null;
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        var hwnd = new WindowInteropHelper(this).Handle;
        // Without a native handle there is nothing to style, so the corner request is skipped.
        if (hwnd == IntPtr.Zero)
        {
            return;
        }

        var corners = DWMWCP_ROUND;
        _ = DwmSetWindowAttribute(hwnd, DWMWA_WINDOW_CORNER_PREFERENCE, ref corners, sizeof(int));
    }
}
