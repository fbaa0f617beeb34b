/*
 * Base class that turns keyboard and mouse input into HotkeyAction values through a HotkeysGroup
 * and dispatches them. Every action first passes CanProcessAction. It is then looked up in the
 * internal mappings that subclasses fill, and otherwise goes to ExecuteActionCore or
 * ExecuteHoldActionCore. Three kinds of action are handled: one-shot actions, hold actions that
 * receive true on start and false on end with at most one active, and double-tap actions
 * recognized per mouse key within 250 ms. Subclasses fill the mappings by calling
 * InitializedRegistries, because the base constructor does not.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;

namespace JalbeDex.Presentation.Controls.CommonWpfPlot
{
    public abstract class UnifiedInteractionBase
    {
        protected readonly HotkeysGroup HotkeysGroup;

        /// <summary>
        /// When true, a KeyDown for a key the group already lists as pressed, such as keyboard
        /// auto-repeat, is ignored completely.
        /// </summary>
        protected virtual bool PreventRepeatedKeyDown => true;

        /// <summary>
        /// An entry here takes precedence over ExecuteActionCore for the same action.
        /// </summary>
        protected readonly Dictionary<HotkeyAction, Action> _internalActionsMapping = new();
        protected readonly Dictionary<HotkeyAction, Action<bool>> _internalHoldActionsMapping = new();

        /// <summary>
        /// A second press counts as a double tap when it comes at most this many milliseconds after
        /// the stored press.
        /// </summary>
        private const int DoubleTapWindowMilliseconds = 250;

        #region Hold State

        /// <summary>
        /// activeHoldAction, activeMouseHoldSource and activeHoldFromMouse describe the single hold
        /// that is currently active. They are reset together when it ends.
        /// </summary>
        private HotkeyAction? activeHoldAction;
        private MouseKeyType activeMouseHoldSource;
        private bool activeHoldFromMouse;

        #endregion

        #region Double Tap State

        /// <summary>
        /// Keyed by mouse key, with MouseKeyType.None for keyboard. Each entry holds the action and
        /// the TickCount64 value of the press that armed it.
        /// </summary>
        private readonly Dictionary<MouseKeyType, (HotkeyAction Action, long LastReleaseAt)> doubleTapState = new();

        #endregion

        protected UnifiedInteractionBase(HotkeysGroup hotkeysGroup)
        {
            HotkeysGroup = hotkeysGroup;
        }

        protected virtual void RegisterInternalActions(Dictionary<HotkeyAction, Action> actions)
        {
        }

        protected virtual void RegisterInternalHoldActions(Dictionary<HotkeyAction, Action<bool>> holdActions)
        {
        }

        #region Hotkeys

        public virtual void CheckPressedKeys()
        {
            // Re-evaluates the keyboard hold after refreshing the group, so a hold whose keys are
            // no longer pressed gets its false call.
            HotkeysGroup.CheckPressedKeys();
            TryExecuteKeyboardHoldAction();
        }

        #endregion

        #region Keyboard

        public virtual void KeyDown(System.Windows.Input.Key key)
        {
            // Runs before the repeat check, so that check sees the group's cleaned set of pressed
            // keys.
            HotkeysGroup.RemoveStalePressedKeys();

            if (PreventRepeatedKeyDown && HotkeysGroup.PressedKeys.Contains(key))
            {
                return;
            }

            OnBeforeKeyDown(key);

            // The key is recorded before any lookup. Dispatch order is one-shot action, additional
            // actions, keyboard hold and then double tap, all with MouseKeyType.None.
            HotkeysGroup.Down(key);
            ExecuteActionByMouseKey(MouseKeyType.None);
            ExecuteAdditionalActions();
            TryExecuteKeyboardHoldAction();
            TryHandleDoubleTap(MouseKeyType.None);

            OnAfterKeyDown(key);
        }

        public virtual void KeyUp(System.Windows.Input.Key key)
        {
            // After the key is released, the hold is re-evaluated. If the group no longer reports
            // a keyboard hold, an active keyboard hold ends with false.
            HotkeysGroup.Up(key);
            ExecuteAdditionalActions();
            TryExecuteKeyboardHoldAction();

            OnAfterKeyUp(key);
        }

        #endregion

        #region Mouse

        public virtual void MouseEnter()
        {
        }

        public virtual void MouseLeave()
        {
            // Leaving the control ends any active hold, whether a key or a mouse button started
            // it.
            TryExecuteHoldAction(HotkeyAction.None, false, MouseKeyType.None);
        }

        public virtual void MouseMove(System.Windows.Input.MouseEventArgs e)
        {
        }

        public virtual void MouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Buttons that map to MouseKeyType.None are ignored entirely.
            var mouseKeyType = DeviceHelper.GetMouseKey(e.ChangedButton);

            if (mouseKeyType == MouseKeyType.None)
            {
                return;
            }

            // The group is refreshed first so that the lookups below see the current keyboard
            // state combined with this button.
            CheckPressedKeys();

            ExecuteActionByMouseKey(mouseKeyType);
            TryExecuteMouseHoldAction(mouseKeyType);
            TryHandleDoubleTap(mouseKeyType);
        }

        public virtual void MouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            var mouseKeyType = DeviceHelper.GetMouseKey(e.ChangedButton);

            if (mouseKeyType == MouseKeyType.None)
            {
                return;
            }

            // Only releasing the button that started the hold ends it. A hold started by Left is
            // not ended by releasing Right.
            if (activeHoldAction.HasValue && activeHoldFromMouse && activeMouseHoldSource == mouseKeyType)
            {
                TryExecuteHoldAction(HotkeyAction.None, true, mouseKeyType);
            }
        }

        public virtual void MouseDoubleClick(System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        public virtual void MouseWheelVertical(int delta)
        {
            var mouseKey = DeviceHelper.GetMouseKey(delta);
            var hotkeyAction = HotkeysGroup.GetHotkeyAction(mouseKey);

            // The default wheel handling runs only when no action is bound to this wheel
            // direction.
            ExecuteAction(hotkeyAction, () => ExecuteMouseWheelDefault(delta));
        }

        public virtual void MouseWheelHorizontal(int delta)
        {
        }

        protected virtual void ExecuteMouseWheelDefault(int delta)
        {
        }

        #endregion

        #region Custom Actions

        protected virtual void OnBeforeKeyDown(System.Windows.Input.Key key)
        {
        }

        protected virtual void OnAfterKeyDown(System.Windows.Input.Key key)
        {
        }

        protected virtual void OnAfterKeyUp(System.Windows.Input.Key key)
        {
        }

        protected virtual bool CanProcessAction(HotkeyAction action) => true;

        protected virtual void ExecuteActionCore(HotkeyAction action)
        {
        }

        protected virtual void ExecuteHoldActionCore(HotkeyAction action, bool state)
        {
        }

        public virtual void ExecuteActionExternal(HotkeyAction action)
        {
        }

        #endregion

        #region Common

        protected void ExecuteActionByMouseKey(MouseKeyType keyType)
        {
            var hotkeyAction = HotkeysGroup.GetHotkeyAction(keyType);

            if (hotkeyAction == HotkeyAction.None) return;

            ExecuteAction(hotkeyAction);
        }

        /// <summary>
        /// The fallback runs only for None. An action that CanProcessAction rejects does nothing,
        /// and the default is not run.
        /// </summary>
        protected void ExecuteAction(HotkeyAction action, Action baseAction)
        {
            if (action == HotkeyAction.None)
            {
                baseAction();

                return;
            }

            ExecuteAction(action);
        }

        protected void ExecuteAction(HotkeyAction action)
        {
            // The internal mapping wins over ExecuteActionCore, and only one of them runs.
            if (action == HotkeyAction.None || !CanProcessAction(action)) return;

            if (_internalActionsMapping.TryGetValue(action, out var internalAction))
            {
                internalAction.Invoke();

                return;
            }

            ExecuteActionCore(action);
        }

        protected void ExecuteAdditionalActions()
        {
            var actions = HotkeysGroup.GetAdditionalHotkeyActions();

            // A null list from the group means no additional actions, and nothing runs.
            if (actions == null) return;

            foreach (var hotkeyAction in actions)
            {
                ExecuteAction(hotkeyAction);
            }
        }

        protected void TryExecuteKeyboardHoldAction()
        {
            var holdAction = HotkeysGroup.GetHoldHotkeyAction(MouseKeyType.None);

            // A hold started by a mouse button is ended only by releasing that button.
            if (holdAction == HotkeyAction.None && activeHoldFromMouse) return;

            // A keyboard hold result of None ends whatever keyboard hold is active. Passing a new
            // action switches the hold to it.
            TryExecuteHoldAction(holdAction, false, MouseKeyType.None);
        }

        protected void TryExecuteMouseHoldAction(MouseKeyType mouseKey)
        {
            var holdAction = HotkeysGroup.GetHoldHotkeyAction(mouseKey);
            TryExecuteHoldAction(holdAction, true, mouseKey);
        }

        /// <summary>
        /// Example: with hold A active, B arrives, so A gets false and then B gets true. If A
        /// arrives again while A is active, A gets true again. If None arrives, A gets false and
        /// the state is cleared.
        /// </summary>
        protected void TryExecuteHoldAction(HotkeyAction hotkeyAction, bool fromMouseSource, MouseKeyType sourceMouseKey)
        {
            if (hotkeyAction == HotkeyAction.None)
            {
                if (activeHoldAction.HasValue)
                {
                    ExecuteHoldAction(activeHoldAction.Value, false);
                    activeHoldAction = null;
                    activeHoldFromMouse = false;
                    activeMouseHoldSource = MouseKeyType.None;
                }

                return;
            }

            if (activeHoldAction.HasValue && activeHoldAction.Value != hotkeyAction)
            {
                ExecuteHoldAction(activeHoldAction.Value, false);
            }

            activeHoldAction = hotkeyAction;
            activeHoldFromMouse = fromMouseSource;
            activeMouseHoldSource = sourceMouseKey;

            ExecuteHoldAction(hotkeyAction, true);
        }

        private void ExecuteHoldAction(HotkeyAction action, bool state)
        {
            // CanProcessAction gates both the start and the end call.
            if (!CanProcessAction(action)) return;

            if (_internalHoldActionsMapping.TryGetValue(action, out var internalHoldAction))
            {
                internalHoldAction.Invoke(state);

                return;
            }

            ExecuteHoldActionCore(action, state);
        }

        /// <summary>
        /// Example: a press at t=1000 stores (A, 1000), and a press at 1200 gives 200 ≤ 250, so the
        /// entry is removed and A runs. A press at 1300 would instead restamp the entry. Removing
        /// the entry means a third quick press starts a new pair. A different action on the same
        /// key also restamps instead of firing.
        /// </summary>
        private void TryHandleDoubleTap(MouseKeyType mouseKeyType)
        {
            var hotkeyAction = HotkeysGroup.GetDoubleTapHotkeyAction(mouseKeyType);

            if (hotkeyAction == HotkeyAction.None)
            {
                return;
            }

            var now = Environment.TickCount64;

            if (doubleTapState.TryGetValue(mouseKeyType, out var previous) &&
                previous.Action == hotkeyAction &&
                now - previous.LastReleaseAt <= DoubleTapWindowMilliseconds)
            {
                doubleTapState.Remove(mouseKeyType);
                ExecuteAction(hotkeyAction);

                return;
            }

            doubleTapState[mouseKeyType] = (hotkeyAction, now);
        }

        /// <summary>
        /// Subclasses call this once their own state is ready. Until then both mappings are empty
        /// and every action goes to the Core methods.
        /// </summary>
        protected void InitializedRegistries()
        {
            RegisterInternalActions(_internalActionsMapping);
            RegisterInternalHoldActions(_internalHoldActionsMapping);
        }
        #endregion
    }
}
