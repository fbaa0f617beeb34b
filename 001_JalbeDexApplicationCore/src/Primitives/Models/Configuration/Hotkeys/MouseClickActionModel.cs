/*
 * Stores mouse hotkey bindings as a map from mouse key to trigger type to action, plus a separate
 * set of additional actions. TrySetPrimaryAction fills the map and refuses a second, different
 * action for the same key and trigger. AddAdditionalAction fills the set and turns on the
 * suppress-click flag that GetAdditionalActions checks. The three public getters go through the
 * private GetAction, which yields HotkeyAction.None for anything unbound. Clear resets the map,
 * the set and the flag together.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using System.Collections.Generic;
using System.Linq;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;

/// <summary>
/// Manages actions for mouse clicks with support for multiple trigger types.
/// </summary>
public class MouseClickActionModel : NotifyPropertyChangedBase
{
    /// <summary>
    /// Inner dictionaries are created on demand by TrySetPrimaryAction, so a missing mouse key
    /// simply means nothing is bound for it.
    /// </summary>
    private readonly Dictionary<MouseKeyType, Dictionary<HotkeyTriggerType, HotkeyAction>> _actionsByMouseKeyAndTrigger = new();
    /// <summary>
    /// As a set, adding the same action twice keeps a single entry.
    /// </summary>
    private readonly HashSet<HotkeyAction> _additionalActions = new();
    private bool _useSuppressClick;

    public HotkeyAction GetAction(MouseKeyType mouseKey)
    {
        return GetAction(mouseKey, HotkeyTriggerType.Single);
    }

    public HotkeyAction GetHoldAction(MouseKeyType mouseKey)
    {
        return GetAction(mouseKey, HotkeyTriggerType.Hold);
    }

    public HotkeyAction GetDoubleTapAction(MouseKeyType mouseKey)
    {
        return GetAction(mouseKey, HotkeyTriggerType.DoubleTap);
    }

    public IReadOnlyList<HotkeyAction>? GetAdditionalActions()
    {
        // Gives null instead of an empty list when nothing was added; otherwise each call returns
        // a fresh array copy.
        return _useSuppressClick
            ? _additionalActions.Any() ? _additionalActions.ToArray() : null
            : null;
    }

    public IEnumerable<HotkeyNotificationEntry> GetNotificationEntries()
    {
        foreach (var (mouseKey, triggers) in _actionsByMouseKeyAndTrigger)
        {
            foreach (var (triggerType, action) in triggers)
            {
                // TrySetPrimaryAction never stores None, so this skip is a guard only.
                if (action == HotkeyAction.None)
                    continue;

                yield return new HotkeyNotificationEntry(mouseKey, triggerType, action);
            }
        }
    }

    /// <summary>
    /// Sets the action for a specific mouse key and trigger type.
    /// Primary actions are exclusive per mouse/trigger pair.
    /// </summary>
    public bool TrySetPrimaryAction(MouseKeyType mouseKey, HotkeyTriggerType triggerType, HotkeyAction action)
    {
        // None counts as success and stores nothing, so a binding can't be removed here; only
        // Clear removes bindings.
        if (action == HotkeyAction.None)
            return true;

        if (!_actionsByMouseKeyAndTrigger.TryGetValue(mouseKey, out var triggers))
        {
            triggers = new Dictionary<HotkeyTriggerType, HotkeyAction>();
            _actionsByMouseKeyAndTrigger[mouseKey] = triggers;
        }

        // Example: with Left+Single bound to A, setting A again returns true, while setting B
        // returns false and A stays bound.
        if (triggers.TryGetValue(triggerType, out var conflictingAction))
            return conflictingAction == action;

        triggers[triggerType] = action;
        return true;
    }

    public void Clear()
    {
        _actionsByMouseKeyAndTrigger.Clear();
        _additionalActions.Clear();
        _useSuppressClick = false;
    }

    /// <summary>
    /// Adds an additional action that can run alongside another action
    /// </summary>
    public void AddAdditionalAction(HotkeyAction action)
    {
        if (action == HotkeyAction.None)
            return;

        _useSuppressClick = true;
        _additionalActions.Add(action);
    }

    private HotkeyAction GetAction(MouseKeyType mouseKey, HotkeyTriggerType triggerType)
    {
        if (!_actionsByMouseKeyAndTrigger.TryGetValue(mouseKey, out var triggers))
            return HotkeyAction.None;

        return triggers.TryGetValue(triggerType, out var action)
            ? action
            : HotkeyAction.None;
    }
}
