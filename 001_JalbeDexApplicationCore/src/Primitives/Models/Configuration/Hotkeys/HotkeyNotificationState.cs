/*
 * Pairs a count of pressed keys with the hotkey entries matched for them, and answers lookups over
 * those entries by trigger type, action and mouse key.
 */
using System.Collections.Generic;
using System.Linq;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;

/// <summary>
/// Immutable snapshot of hotkey state.
/// </summary>
public sealed class HotkeyNotificationState
{
    /// <summary>
    /// Has zero pressed keys and no entries, so every lookup on it returns false or yields nothing.
    /// </summary>
    public static readonly HotkeyNotificationState Empty = new(0, []);

    public HotkeyNotificationState(int pressedKeysCount, IReadOnlyList<HotkeyNotificationEntry> entries)
    {
        PressedKeysCount = pressedKeysCount;
        Entries = entries;
    }

    public int PressedKeysCount { get; }

    public IReadOnlyList<HotkeyNotificationEntry> Entries { get; }

    /// <summary>
    /// Entries whose action is None are skipped, and duplicate actions are kept.
    /// </summary>
    public IEnumerable<HotkeyAction> GetPrimarySingleActions()
    {
        return Entries
            .Where(static e => e.TriggerType == HotkeyTriggerType.Single && e.Action != HotkeyAction.None)
            .Select(static e => e.Action);
    }

    public bool HasPrimarySingleAction(HotkeyAction action)
    {
        // None is not excluded here, so asking for None is true when any single-trigger entry has
        // no action.
        return Entries.Any(e => e.TriggerType == HotkeyTriggerType.Single && e.Action == action);
    }

    public bool HasPrimaryAction(MouseKeyType mouseKey, HotkeyTriggerType triggerType, HotkeyAction action)
    {
        // All three of mouse key, trigger type and action must match on one entry.
        return Entries.Any(e => e.MouseKey == mouseKey && e.TriggerType == triggerType && e.Action == action);
    }
}
