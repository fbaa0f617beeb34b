/*
 * Immutable record tying a mouse key and trigger type to a hotkey action.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;

public sealed record HotkeyNotificationEntry(MouseKeyType MouseKey, HotkeyTriggerType TriggerType, HotkeyAction Action)
{
}
