/*
 * Full-screen state keyed by Guid. Toggle accepts a null Guid, IsFullScreen reports the state, and
 * StateChanged notifies listeners.
 */
using System;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.State
{
    public interface IFullScreenModeManager
    {
        void ToggleFullScreenMode(Guid? guid);
        void RemoveFullscrennable(Guid guid);

        event Action? StateChanged;
        bool IsFullScreen { get; }
    }
}
