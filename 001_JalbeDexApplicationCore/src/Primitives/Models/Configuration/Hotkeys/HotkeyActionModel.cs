/*
 * Models one configurable hotkey: defaults fixed at construction, plus actual key, mouse key,
 * modifiers and enabled state that raise change notifications. Setting ActualKey or ActualMouseKey
 * first recomputes IsEnabled from whether either is set, then recomputes IsDefault against the
 * defaults, then notifies DisplayCombination. Setting ActualModifiers or IsEnabled only recomputes
 * IsDefault and notifies DisplayCombination. DisplayCombination is rebuilt on every read from the
 * actual values using KeyMapper lookups. Attached bindings and additional actions are append-only
 * lists that silently skip duplicates, and the localized name and hint are read through L using
 * the required translation keys.
 */
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Utilities;
using System.Windows.Input;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;

public class HotkeyActionModel(
    HotkeyAction hotkeyAction,
    HotkeysGroup parent,
    MouseKeyType? defaultMouseKey,
    Key? defaultKey,
    List<ModifierKeys> defaultModifiers) : DynamicLocalizedNotifyPropertyChangedBase
{
    //##################################################//
    //Static
    //##################################################//
    public HotkeysGroup Parent => parent;

    public HotkeyAction HotkeyAction => hotkeyAction;

    /// <summary>
    /// Defaults to Single unless set in an object initializer; IsDoubleTap and IsHold are derived
    /// from it.
    /// </summary>
    public HotkeyTriggerType TriggerType { get; init; } = HotkeyTriggerType.Single;

    public bool IsDoubleTap => TriggerType == HotkeyTriggerType.DoubleTap;
    public bool IsHold => TriggerType == HotkeyTriggerType.Hold;

    public IReadOnlyList<AttachedHotkeyBinding> AttachedBindings => _attachedBindings;
    public IReadOnlyList<AdditionalHotkeyAction> AdditionalActions => _additionalActions;

    public bool CanBeDisabled { get; init; } = true;

    public bool CanBeChanged { get; init; } = true;

    public IReadOnlyCollection<MouseKeyType> DisallowedMouseKeys { get; init; } = [];

    /// <summary>
    /// MouseKeyType.None is never reported as disallowed, even if it appears in
    /// DisallowedMouseKeys.
    /// </summary>
    public bool IsMouseKeyDisallowed(MouseKeyType mouseKey) => mouseKey != MouseKeyType.None && DisallowedMouseKeys.Contains(mouseKey);

    public Key? DefaultKey { get; } = defaultKey;
    public MouseKeyType? DefaultMouseKey { get; } = defaultMouseKey;

    /// <summary>
    /// Computed once from the constructor list; RefreshDefault compares the mapped actual modifiers
    /// against this cached value.
    /// </summary>
    public int DefaultMappedToIntModifiers { get; } = DeviceHelper.MapModifierKeysToInt(defaultModifiers);
    /// <summary>
    /// A copy of the constructor list, so later changes to that list do not alter DefaultModifiers.
    /// </summary>
    public List<ModifierKeys> DefaultModifiers { get; } = [.. defaultModifiers];

    //##################################################//
    //Dynamic
    //##################################################//
    public Key? ActualKey
    {
        get => GetProperty(ref _actualKey);
        // RefreshEnabled runs before RefreshDefault, so IsDefault is evaluated after IsEnabled has
        // been updated.
        set => SetProperty(ref _actualKey, value, () => { RefreshEnabled(); RefreshDefault(); OnPropertyChanged(nameof(DisplayCombination)); }, nameof(ActualKey));
    }

    public MouseKeyType? ActualMouseKey
    {
        get => GetProperty(ref _actualMouseKey);
        set => SetProperty(ref _actualMouseKey, value, () => { RefreshEnabled(); RefreshDefault(); OnPropertyChanged(nameof(DisplayCombination)); }, nameof(ActualMouseKey));
    }

    public List<ModifierKeys> ActualModifiers
    {
        get => GetProperty(ref _actualModifiers);
        set => SetProperty(ref _actualModifiers, value, () => { RefreshDefault(); OnPropertyChanged(nameof(DisplayCombination)); }, nameof(ActualModifiers));
    }

    public bool IsEnabled
    {
        get => GetProperty(ref _isEnabled);
        set => SetProperty(ref _isEnabled, value, () => { RefreshDefault(); OnPropertyChanged(nameof(DisplayCombination)); }, nameof(IsEnabled));
    }

    public bool IsDefault
    {
        get => GetProperty(ref _isDefault);
        set => SetProperty(ref _isDefault, value, nameof(IsDefault));
    }

    //##################################################//
    //Backing fields
    //##################################################//
    private readonly List<AttachedHotkeyBinding> _attachedBindings = [];
    private readonly List<AdditionalHotkeyAction> _additionalActions = [];

    private Key? _actualKey = defaultKey;
    private MouseKeyType? _actualMouseKey = defaultMouseKey;
    /// <summary>
    /// Starts as the same list instance passed to the constructor, unlike DefaultModifiers, which
    /// is a copy.
    /// </summary>
    private List<ModifierKeys> _actualModifiers = defaultModifiers;
    private bool _isEnabled = true;
    private bool _isDefault = true;

    //##################################################//
    //Public methods
    //##################################################//
    public void AttachBinding(
        HotkeyAction action,
        HotkeyTriggerType triggerType,
        MouseKeyType mouseKeyType,
        bool inheritMouseKeyTypeFromPrimary = false)
    {
        // None is rejected with an ArgumentException.
        if (action == HotkeyAction.None)
            throw new ArgumentException("Action cannot be None.", nameof(action));

        // A binding is a duplicate only when all four fields match; a duplicate is ignored without
        // error.
        if (_attachedBindings.Any(x =>
            x.TriggerType == triggerType &&
            x.MouseKeyType == mouseKeyType &&
            x.InheritMouseKeyTypeFromPrimary == inheritMouseKeyTypeFromPrimary &&
            x.Action == action))
            return;

        _attachedBindings.Add(new AttachedHotkeyBinding(action, triggerType, mouseKeyType, inheritMouseKeyTypeFromPrimary));
    }

    public void AddAdditionalAction(HotkeyAction action, MouseKeyType mouseKeyType)
    {
        if (action == HotkeyAction.None)
            throw new ArgumentException("Action cannot be None.", nameof(action));

        // Duplicates are matched on mouse key and action together and are skipped.
        if (_additionalActions.Any(x => x.MouseKeyType == mouseKeyType && x.Action == action))
            return;
        _additionalActions.Add(new AdditionalHotkeyAction(action, mouseKeyType));
    }

    /// <summary>
    /// Required, so every construction must supply these keys in an object initializer.
    /// </summary>
    public required TranslationKey HotkeyActionName { get; init; }
    public required TranslationKey HotkeyActionHint { get; init; }

    public required TranslationKey HotkeySection { get; init; }
    public required TranslationKey HotkeyCategory { get; init; }

    [LocalizedProperty]
    public string HotkeyActionNameText => L[HotkeyActionName];
    [LocalizedProperty]
    public string HotkeyActionHintText => L[HotkeyActionHint];

    /// <summary>
    /// Not stored; the setters raise the change notification for it explicitly.
    /// </summary>
    public string DisplayCombination => FormatDisplayCombination();
    public string GetDefaultDisplayCombination()
    {
        // Both defaults must be present; a default key with a null default mouse key yields an
        // empty string.
        if (!DefaultKey.HasValue || !DefaultMouseKey.HasValue) return string.Empty;

        return FormatDisplayCombination(
            DefaultKey.Value,
            DefaultModifiers,
            DefaultMouseKey.Value);
    }

    private string FormatDisplayCombination()
    {
        // Returns empty unless both ActualKey and ActualMouseKey are non-null, even when IsEnabled
        // is true.
        if (!ActualKey.HasValue || !ActualMouseKey.HasValue) return string.Empty;

        return FormatDisplayCombination(
            ActualKey.Value,
            ActualModifiers,
            ActualMouseKey.Value);
    }

    private static string FormatDisplayCombination(Key key, List<ModifierKeys> modifiers, MouseKeyType mouseKey)
    {
        string displayCombination = string.Empty;

        // Case for when both binding key and modifiers are empty -> Displaying just the mouse key
        if (key == Key.None && modifiers.Count == 0)
        {
            // Passing false makes the result just the mouse key text, or empty if the mouse key is
            // None.
            return FormatWithMouseKey(displayCombination, false, mouseKey);
        }

        if (modifiers.Count > 0 && key != Key.None)
        {
            // Modifiers use their enum names, so [Control, Shift] produces "Control+Shift+"
            // followed by the mapped key text.
            displayCombination = $"{string.Join("+", modifiers)}+{KeyMapper.KeyToStringDict[key]}";
        }
        else if (modifiers.Count > 0)
        {
            displayCombination = string.Join("+", modifiers);
        }
        else if (key != Key.None)
        {
            displayCombination = KeyMapper.KeyToStringDict[key];
        }

        // Reached only when a modifier or key exists, so baseText is non-empty here.
        return FormatWithMouseKey(displayCombination, true, mouseKey);
    }

    private static string FormatWithMouseKey(string baseText, bool hasKeyPart, MouseKeyType mouseKey)
    {
        // With no mouse key, only the keyboard part is shown.
        if (mouseKey == MouseKeyType.None) return baseText;

        string mousePart = KeyMapper.MouseKeyToStringDict[mouseKey];
        // Joining with a space yields the form "base + mouse" with spaces around the plus sign.
        return hasKeyPart
            ? string.Join(' ', baseText, '+', mousePart)
            : mousePart;
    }
    //##################################################//
    //State refresh
    //##################################################//
    private bool IsActualCombinationPresent(Key? binding, MouseKeyType? mouse) => binding is not null || mouse is not null;
    /// <summary>
    /// Both actual and default counting as empty means the hotkey is treated as default.
    /// </summary>
    private void RefreshDefault()
    {
        bool currentHasCombination = IsActualCombinationPresent(ActualKey, ActualMouseKey);
        bool defaultHasCombination = IsActualCombinationPresent(DefaultKey, DefaultMouseKey);

        if (!currentHasCombination && !defaultHasCombination)
        {
            IsDefault = true;
            return;
        }

        // Modifiers are compared through their mapped integer values rather than by list identity,
        // so a different list instance with the same mapped value still counts as default.
        IsDefault = currentHasCombination == defaultHasCombination
            && ActualKey == DefaultKey
            && ActualMouseKey == DefaultMouseKey
            && DeviceHelper.MapModifierKeysToInt(ActualModifiers) == DefaultMappedToIntModifiers;
    }

    /// <summary>
    /// Clearing both the key and the mouse key disables the hotkey, and setting either enables it;
    /// an explicit IsEnabled value holds until the next key or mouse-key change.
    /// </summary>
    private void RefreshEnabled()
    {
        IsEnabled = IsActualCombinationPresent(ActualKey, ActualMouseKey);
    }
}
