/*
 * Moves one registered control at a time into a single shared fullscreen container and back again.
 * Each control is registered under a Guid together with the container it normally lives in.
 * ToggleFullScreenMode first empties the shared container and returns any current fullscreen
 * control to its own container. It then either stops (same Guid, unknown Guid, or a control in
 * another window) or moves the new control into the shared container. IsFullScreen tracks the
 * outcome and raises StateChanged only when the value actually changes.
 */
using JalbeDex.ApplicationCore.Primitives.Interfaces.State;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace JalbeDex.Presentation.SystemSpecific.StateServices;

public class FullScreenModeManager : IFullScreenModeManager
{
    /// <summary>
    /// Per Guid: the control's usual parent container and the control itself; registering a Guid
    /// again replaces the earlier pair.
    /// </summary>
    private readonly Dictionary<Guid, (Decorator FullScreenContainer, Decorator FullScreenableControl)> _fullscreenables = [];
    private Decorator? _fullScreenContainer;
    private Guid? _currentFullScreenableGuid;

    private bool _isFullScreen;

    #region IFullScreenModeManager

    public event Action? StateChanged;

    public bool IsFullScreen
    {
        get => _isFullScreen;
        set
        {
            if (value == _isFullScreen)
                return;

            _isFullScreen = value;
            StateChanged?.Invoke();
        }
    }

    public void RegisterFullscreenContainer(Decorator fullScreenContainer)
    {
        _fullScreenContainer = fullScreenContainer;
    }

    public void RegisterFullscreenableControl(Decorator fullScreenableContainer, Decorator fullScreenableControl, Guid guid)
    {
        _fullscreenables[guid] = (fullScreenableContainer, fullScreenableControl);
    }

    public void ToggleFullScreenMode(Guid? guid)
    {
        // With no shared container registered nothing can be shown fullscreen, and any current
        // control is left where it is.
        if (_fullScreenContainer is null)
        {
            IsFullScreen = false;
            return;
        }

        _fullScreenContainer.Child = null;
        _fullScreenContainer.DataContext = null;

        if (_currentFullScreenableGuid.HasValue)
        {
            // Don't override running controls
            if (_fullscreenables.TryGetValue(_currentFullScreenableGuid.Value, out (Decorator FullScreenContainer, Decorator FullScreenableControl) value))
            {
                value.FullScreenContainer.Child = value.FullScreenableControl;
            }

            // Click on the same item again to close fullscreen
            if (guid == _currentFullScreenableGuid)
            {
                _currentFullScreenableGuid = null;
                IsFullScreen = false;
                return;
            }

            _currentFullScreenableGuid = null;
        }

        if (!guid.HasValue || !_fullscreenables.TryGetValue(guid.Value, out (Decorator FullScreenContainer, Decorator FullScreenableControl) fullscreen))
        {
            IsFullScreen = false;
            return;
        }

        // Trying to fullscreen in another window, which isn't possible
        if (PresentationSource.FromVisual(_fullScreenContainer) is not HwndSource fullscreenableHwndSource ||
            PresentationSource.FromVisual(fullscreen.FullScreenableControl) is not HwndSource otherHwndSource ||
            fullscreenableHwndSource.Handle != otherHwndSource.Handle)
        {
            IsFullScreen = false;
            return;
        }

        // The shared container takes the home container's DataContext so the moved control's
        // bindings keep resolving.
        _fullScreenContainer.DataContext = fullscreen.FullScreenContainer.DataContext;
        // The control is detached from its home container before being given to the shared one,
        // because a WPF element can only have one parent.
        fullscreen.FullScreenContainer.Child = null;

        _fullScreenContainer.Child = fullscreen.FullScreenableControl;
        _currentFullScreenableGuid = guid.Value;

        IsFullScreen = true;
    }

    public void RemoveFullscrennable(Guid guid)
    {
        // Removing the Guid that is fullscreen clears the shared container and leaves fullscreen
        // mode before the registration is dropped.
        if (guid == _currentFullScreenableGuid && _fullScreenContainer is not null)
        {
            _fullScreenContainer.Child = null;
            _fullScreenContainer.DataContext = null;

            _currentFullScreenableGuid = null;
            IsFullScreen = false;
        }

        _fullscreenables.Remove(guid);
    }
    #endregion
}
