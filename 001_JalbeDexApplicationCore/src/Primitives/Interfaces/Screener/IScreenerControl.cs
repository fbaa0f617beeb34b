/*
 * Disposable screener control that must offer Initialize and exposes its refresh service.
 */
using System;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Screener;

public interface IScreenerControl : IDisposable
{
    void Initialize();
    IScreenerRefreshService ScreenerRefreshService { get; }
}
