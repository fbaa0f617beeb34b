/*
 * Immutable binding of a hotkey action to trigger and mouse key types, plus a flag that defaults
 * to false.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;

public sealed record AttachedHotkeyBinding(
    HotkeyAction Action,
    HotkeyTriggerType TriggerType,
    MouseKeyType MouseKeyType,
    bool InheritMouseKeyTypeFromPrimary = false);
