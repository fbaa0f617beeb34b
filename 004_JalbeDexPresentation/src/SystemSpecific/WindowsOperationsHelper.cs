using System.Diagnostics;
using System.Runtime.InteropServices;

namespace JalbeDex.Presentation.SystemSpecific;

public static class WindowsOperationsHelper
{
    private const int SwRestore = 9;

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr windowHandle, int command);

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr windowHandle);

    [DllImport("user32.dll")]
    private static extern bool IsIconic(IntPtr windowHandle);

    /// <summary>
    /// Brings the main window of the given process to the front, restoring it when minimized.
    /// </summary>
    public static void MakeProcessFocused(Process process)
    {
        IntPtr handle = process.MainWindowHandle;
        if (handle == IntPtr.Zero)
            return;

        if (IsIconic(handle))
            ShowWindow(handle, SwRestore);

        SetForegroundWindow(handle);
    }
}
