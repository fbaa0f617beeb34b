/*
 * Immutable value pairing a hotkey action with a mouse key type.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;

public sealed record AdditionalHotkeyAction(HotkeyAction Action, MouseKeyType MouseKeyType);
