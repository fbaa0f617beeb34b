/*
 * Tracks a drawing's progress: not started, in progress or finished; None, value 0, is the
 * default.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Chart
{
    public enum DrawingState
    {
        None,
        Drawing,
        DrawingEnded
    }
}
