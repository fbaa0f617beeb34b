/*
 * Holds the three outcomes of a close request: close the window, close the whole app, or cancel;
 * CloseWindow is the default.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Application
{
    public enum CloseWindowDecision
    {
        CloseWindow,
        CloseApp,
        Cancel
    }
}
