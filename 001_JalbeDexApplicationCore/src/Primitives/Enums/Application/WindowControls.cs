/*
 * Names the caption buttons a window offers: close, minimize, maximize and restore; Close is 0.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Application
{
    public enum WindowControls
    {
        Close,
        Minimize,
        Maximize,
        Restore
    }
}
