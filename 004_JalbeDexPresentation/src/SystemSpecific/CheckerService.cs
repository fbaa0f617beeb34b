/*
 * Startup helpers: one reports whether any command-line argument equals "--checked" in any case,
 * and the other finds another process sharing this process's name, such as an instance already
 * running.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace JalbeDex.Presentation.SystemSpecific;

public static class CheckerService
{
    public static Boolean IsLaunchedByUpdater()
    {
        return Environment.GetCommandLineArgs().Any(arg => arg.Equals("--checked", StringComparison.OrdinalIgnoreCase));
    }    
    
    public static Process? GetRunningProcess()
    {
        var thisProc = System.Diagnostics.Process.GetCurrentProcess();
        // Returns null when this is the only process with that name.
        return Process.GetProcessesByName(thisProc.ProcessName)
            .FirstOrDefault(p => p.Id != thisProc.Id);
    }
}
