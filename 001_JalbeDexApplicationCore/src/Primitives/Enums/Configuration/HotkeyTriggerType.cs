/*
 * How a hotkey fires: single press, hold or double tap; Single, value 0, is the default.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Configuration
{
    public enum HotkeyTriggerType
    {
        Single,
        Hold,
        DoubleTap
    }
}
