/*
 * Keeps a list of hotkey action models, builds from them a lookup from key-plus-modifier
 * combinations to mouse-click action sets, and tracks which keys are held to pick the set that is
 * active now. Loading, replacing or disabling a binding rebuilds the lookup through
 * InitializeHotkeys and TryPutOnHotkey. Down, Up, CheckPressedKeys and RemoveStalePressedKeys
 * update the pressed keys, and each then calls RefreshActiveClicks, which the Get*HotkeyAction
 * queries read. ReplaceHotkey checks a new binding against this group's models and those of
 * CollidedGroups, and restores the old values if it is rejected.
 */
using System.Collections.Concurrent;
using System.Windows.Input;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;

public class HotkeysGroup : NotifyPropertyChangedBase, IHotkeyConfigurationSavable
{
    /// <summary>
    /// Holds every key that appears in a built binding, including each physical key mapped from a
    /// modifier; CheckPressedKeys polls only these keys.
    /// </summary>
    private readonly HashSet<Key> _currentKeys = [];
    /// <summary>
    /// Fallback set used when no combination matches; it is never put in the dictionary, so Clear
    /// leaves it untouched.
    /// </summary>
    private readonly MouseClickActionModel _emptyMouseClicks = new();
    private MouseClickActionModel _currentMouseClicks;

    public List<HotkeyActionModel> NewHotkeyActionModels { get; private set; } = [];

    /// <summary>
    /// Other groups whose models ReplaceHotkey also checks for collisions.
    /// </summary>
    public HashSet<HotkeysGroup> CollidedGroups { get; private set; } = [];

    private readonly ConcurrentDictionary<Combination, MouseClickActionModel> _mouseClicksDictionary = [];
    private readonly HashSet<Key> _pressedKeys = [];

    public IReadOnlySet<Key> PressedKeys => _pressedKeys;

    private readonly SavableConfigurationType _configurationAreaType = SavableConfigurationType.HotkeyGroup;

    public HotkeysGroup()
    {
        _currentMouseClicks = _emptyMouseClicks;
    }

    public HotkeyAction GetHotkeyAction(MouseKeyType mouseKey)
    {
        return _currentMouseClicks.GetAction(mouseKey);
    }

    public HotkeyAction GetHoldHotkeyAction(MouseKeyType mouseKey)
    {
        return _currentMouseClicks.GetHoldAction(mouseKey);
    }

    public HotkeyAction GetDoubleTapHotkeyAction(MouseKeyType mouseKey)
    {
        return _currentMouseClicks.GetDoubleTapAction(mouseKey);
    }

    public IReadOnlyList<HotkeyAction> GetAdditionalHotkeyActions()
    {
        return _currentMouseClicks.GetAdditionalActions();
    }

    public HotkeyNotificationState GetNotificationState()
    {
        // The count covers every pressed key, modifier keys included.
        return new HotkeyNotificationState(_pressedKeys.Count, _currentMouseClicks.GetNotificationEntries().ToList());
    }

    public void InsertCollidedGroups(HashSet<HotkeysGroup> collidedGroups)
    {
        CollidedGroups = collidedGroups;
    }

    /// <summary>
    /// Rebuilds the pressed set from the live keyboard state, but only for keys used by some
    /// binding, so other held keys are not recorded.
    /// </summary>
    public void CheckPressedKeys()
    {
        _pressedKeys.Clear();

        foreach (var key in _currentKeys.Where(Keyboard.IsKeyDown))
        {
            _pressedKeys.Add(key);
        }

        RefreshActiveClicks();
    }

    public void RemoveStalePressedKeys()
    {
        if (_pressedKeys.Count == 0)
        {
            return;
        }

        // The released keys are copied to a list before removal, because removing items from a
        // HashSet while enumerating it throws.
        var releasedKeys = _pressedKeys.Where(static key => !Keyboard.IsKeyDown(key)).ToList();
        if (releasedKeys.Count == 0)
        {
            return;
        }

        foreach (var releasedKey in releasedKeys)
        {
            _pressedKeys.Remove(releasedKey);
        }

        RefreshActiveClicks();
    }

    /// <summary>
    /// Key.None is ignored, so it never enters the pressed set.
    /// </summary>
    public void Down(Key key)
    {
        if (key == Key.None)
        {
            return;
        }

        _pressedKeys.Add(key);

        RefreshActiveClicks();
    }

    public void Up(Key key)
    {
        if (key == Key.None)
        {
            return;
        }

        _pressedKeys.Remove(key);

        RefreshActiveClicks();
    }

    /// <summary>
    /// Replaces the model list and rebuilds the lookup, discarding the success flag from the
    /// rebuild.
    /// </summary>
    public void InitializeHotkeys(List<HotkeyActionModel> newHotkeyActionModels)
    {
        Clear();
        NewHotkeyActionModels = newHotkeyActionModels;
        InitializeHotkeys();
    }

    /// <summary>
    /// Returns false without changes when the key or mouse key is already unset; otherwise it
    /// clears all three values, rebuilds and raises ConfigurationAreaChanged.
    /// </summary>
    public bool DisableHotkey(HotkeyActionModel targetModel)
    {
        if (targetModel.ActualKey is not { } originalKey || targetModel.ActualMouseKey is not { } originalMouseKey)
        {
            return false;
        }

        targetModel.ActualKey = null;
        targetModel.ActualMouseKey = null;
        targetModel.ActualModifiers = [];

        InitializeHotkeys();
        NotifyConfigureAreaChanged();

        return true;
    }

    /// <summary>
    /// Models with no key or no mouse key count as success and add nothing. Keys are recorded
    /// before the actions are set, so they stay tracked even if a later step fails. On the first
    /// refused action it returns false, and the model's remaining bindings are skipped.
    /// </summary>
    private bool TryPutOnHotkey(HotkeyActionModel a)
    {
        if (a.ActualKey is not { } key || a.ActualMouseKey is not { } mouseKey)
        {
            return true;
        }

        var modifiers = DeviceHelper.MapModifierKeysToInt(a.ActualModifiers);

        AddKeysToCollection(a);

        var combination = new Combination(key, modifiers);
        var clicks = _mouseClicksDictionary.GetOrAdd(combination, static _ => new MouseClickActionModel());

        if (!clicks.TrySetPrimaryAction(mouseKey, a.TriggerType, a.HotkeyAction))
        {
            return false;
        }

        foreach (var binding in a.AttachedBindings)
        {
            var bindingMouseKey = binding.InheritMouseKeyTypeFromPrimary
                ? mouseKey
                : binding.MouseKeyType;

            if (!clicks.TrySetPrimaryAction(bindingMouseKey, binding.TriggerType, binding.Action))
            {
                return false;
            }
        }

        // Only additional actions whose mouse key is None are added to the set.
        foreach (var additionalAction in a.AdditionalActions.Where(static x => x.MouseKeyType is MouseKeyType.None))
        {
            clicks.AddAdditionalAction(additionalAction.Action);
        }

        return true;
    }

    /// <summary>
    /// A disallowed mouse key is rejected before anything changes. Otherwise the new values are
    /// applied first, then checked for collisions, then rebuilt. Because of the short-circuit, the
    /// rebuild runs only if there is no collision. On either failure the old values are restored
    /// and rebuilt again. The change event is raised only on success.
    /// </summary>
    public bool ReplaceHotkey(HotkeyActionModel targetModel,
        Key? newKey, MouseKeyType? newMouseKey, List<ModifierKeys> newModifierKeys)
    {
        if (newMouseKey.HasValue && targetModel.IsMouseKeyDisallowed(newMouseKey.Value))
        {
            return false;
        }

        var oldKey = targetModel.ActualKey;
        var oldMouseKey = targetModel.ActualMouseKey;
        var oldModifierKeys = targetModel.ActualModifiers;

        targetModel.ActualModifiers = newModifierKeys;
        targetModel.ActualMouseKey = newMouseKey;
        targetModel.ActualKey = newKey;

        // CheckTargetDevelop leaves out the target model itself from this combined list.
        var newModels = NewHotkeyActionModels.Concat(CollidedGroups.SelectMany(static g => g.NewHotkeyActionModels))
            .ToList();

        if (CheckTargetDevelop(targetModel, newModels) || !InitializeHotkeys())
        {
            targetModel.ActualKey = oldKey;
            targetModel.ActualMouseKey = oldMouseKey;
            targetModel.ActualModifiers = oldModifierKeys;

            InitializeHotkeys();

            return false;
        }

        NotifyConfigureAreaChanged();

        return true;
    }

    /// <summary>
    /// Clears each click set before the dictionary itself.
    /// </summary>
    private void Clear()
    {
        foreach (var combinationGroups in _mouseClicksDictionary.Values)
        {
            combinationGroups.Clear();
        }

        _mouseClicksDictionary.Clear();
        _currentKeys.Clear();
    }

    /// <summary>
    /// Keeps going after a failure so every model gets a chance to be added, and returns false if
    /// any one failed.
    /// </summary>
    private bool InitializeHotkeys()
    {
        Clear();

        var allOk = true;
        foreach (var additionalInfo in NewHotkeyActionModels)
        {
            if (!TryPutOnHotkey(additionalInfo))
            {
                allOk = false;
            }
        }

        return allOk;
    }

    /// <summary>
    /// For each modifier, adds every key paired with it in ModifierKeysMap. For example, a modifier
    /// that is mapped to two physical keys adds both of them.
    /// </summary>
    private void AddKeysToCollection(HotkeyActionModel a)
    {
        if (a.ActualKey is { } key && key != Key.None)
        {
            _currentKeys.Add(key);
        }

        if (a.ActualModifiers.Count is 0)
        {
            return;
        }

        var modifierViewKeys = a.ActualModifiers.SelectMany(static modifier =>
                DeviceHelper.ModifierKeysMap.Where(x => x.Item2 == modifier)
                    .Select(static pair => pair.Item1))
            .ToHashSet();

        _currentKeys.UnionWith(modifierViewKeys);
    }

    /// <summary>
    /// Yields nothing for an unbound model. Otherwise it yields the primary action first, then each
    /// attached binding on the same combination, each marked as attached.
    /// </summary>
    private static IEnumerable<ActionCollisionCandidate> EnumerateCollisionCandidates(HotkeyActionModel source)
    {
        if (source.ActualKey is not { } key || source.ActualMouseKey is not { } mouseKey)
        {
            yield break;
        }

        var modifiers = DeviceHelper.MapModifierKeysToInt(source.ActualModifiers);

        yield return new ActionCollisionCandidate(
            new Combination(key, modifiers),
            mouseKey, source.TriggerType, source.HotkeyAction,
            source, false);

        foreach (var binding in source.AttachedBindings)
        {
            var bindingMouseKey = binding.InheritMouseKeyTypeFromPrimary ? mouseKey : binding.MouseKeyType;

            yield return new ActionCollisionCandidate(new Combination(key, modifiers),
                bindingMouseKey, binding.TriggerType, binding.Action,
                source, true);
        }
    }

    /// <summary>
    /// Returns true on a collision. Rule one: another candidate with the same combination and mouse
    /// key but a different action; attached bindings count here, and the same action on the same
    /// slot is allowed. Rule two applies only between primaries: the same combination where exactly
    /// one side uses MouseKeyType.None. For example, Ctrl+A with None collides with Ctrl+A with a
    /// mouse button.
    /// </summary>
    private static bool CheckTargetDevelop(HotkeyActionModel a, IEnumerable<HotkeyActionModel> b)
    {
        var sourceCandidates = EnumerateCollisionCandidates(a).ToList();
        if (sourceCandidates.Count == 0)
        {
            return false;
        }

        var targetCandidates = b.Where(x => x != a)
            .SelectMany(EnumerateCollisionCandidates).ToList();

        foreach (var sourceCandidate in sourceCandidates)
        {
            if (targetCandidates.Any(x =>
                    x.Combination == sourceCandidate.Combination
                    && x.MouseKeyType == sourceCandidate.MouseKeyType
                    && x.Action != sourceCandidate.Action))
            {
                return true;
            }

            var sourceUsesMouseKeyNone = sourceCandidate.MouseKeyType is MouseKeyType.None;

            if (targetCandidates.Any(x => !sourceCandidate.IsAttachedBinding
                                          && !x.IsAttachedBinding
                                          && x.Combination == sourceCandidate.Combination
                                          && x.MouseKeyType switch
                                          {
                                              MouseKeyType.None when !sourceUsesMouseKeyNone => true,
                                              not MouseKeyType.None when sourceUsesMouseKeyNone => true,
                                              _ => false
                                          }))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Modifier keys are removed from the pressed set first. If zero or one other key remains, the
    /// set is looked up under that key (or Key.None). Two or more other keys select the empty set.
    /// For example, {LeftCtrl, A} looks up A with the Ctrl value, while {A, B} gives the empty set.
    /// </summary>
    private void RefreshActiveClicks()
    {
        var matchingKeys = new HashSet<Key>(_pressedKeys);
        matchingKeys.ExceptWith(DeviceHelper.AllModifiers);

        if (matchingKeys.Count <= 1)
        {
            var key = matchingKeys.Count == 1 ? matchingKeys.Single() : Key.None;

            // The modifier value comes from DeviceHelper's live reading, not from _pressedKeys.
            var modifiersValue = DeviceHelper.MapModifierKeysToInt(DeviceHelper.GetPressedModifierKeys());
            _currentMouseClicks =
                _mouseClicksDictionary.GetValueOrDefault(new Combination(key, modifiersValue), _emptyMouseClicks);

            return;
        }

        _currentMouseClicks = _emptyMouseClicks;
    }

    public SavableConfigurationType ConfigurationAreaType => _configurationAreaType;

    public event EventHandler<SavableConfigurationType>? ConfigurationAreaChanged;

    public void InitConfigurationAreaChanged()
    { }

    private void NotifyConfigureAreaChanged()
    {
        ConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);
    }

    /// <summary>
    /// A null list leaves everything unchanged. DTOs are queued per action, so several models with
    /// the same action take successive DTOs in list order. Models that cannot be changed, or that
    /// have no DTO left, keep their current values. No change event is raised.
    /// </summary>
    public void Load(List<HotkeyDTO>? dtoList)
    {
        if (dtoList is null)
        {
            return;
        }

        var dtosByAction = dtoList.GroupBy(static x => x.Action)
            .ToDictionary(static groupedDtos => groupedDtos.Key,
                static groupedDtos => new Queue<HotkeyDTO>(groupedDtos));

        foreach (var model in NewHotkeyActionModels)
        {
            if (!model.CanBeChanged || !dtosByAction.TryGetValue(model.HotkeyAction, out var dtos) || dtos.Count is 0)
            {
                continue;
            }

            var dto = dtos.Dequeue();
            // A saved mouse key that the model disallows makes the model fall back to all three of
            // its defaults.
            if (dto.MouseKey is { } dtoMouseKey && model.IsMouseKeyDisallowed(dtoMouseKey))
            {
                model.ActualKey = model.DefaultKey;
                model.ActualMouseKey = model.DefaultMouseKey;
                model.ActualModifiers = model.DefaultModifiers.ToList();
            }
            else
            {
                model.ActualKey = dto.Key;
                model.ActualMouseKey = dto.MouseKey;
                model.ActualModifiers = dto.Modifiers ?? [];
            }
        }

        InitializeHotkeys();
    }

    /// <summary>
    /// Writes every model, including those that cannot be changed, and uses an empty list when the
    /// modifiers are null.
    /// </summary>
    public List<HotkeyDTO> Save()
    {
        return NewHotkeyActionModels.Select(static a => new HotkeyDTO
        {
            Action = a.HotkeyAction, Key = a.ActualKey, MouseKey = a.ActualMouseKey,
            Modifiers = a.ActualModifiers ?? []
        }).ToList();
    }

    /// <summary>
    /// Describes one action slot for collision checks; IsAttachedBinding separates bindings from
    /// the primary action, because rule two ignores bindings.
    /// </summary>
    private sealed record ActionCollisionCandidate(
        Combination Combination,
        MouseKeyType MouseKeyType,
        HotkeyTriggerType TriggerType,
        HotkeyAction Action,
        HotkeyActionModel Source,
        bool IsAttachedBinding);
}
