/*
 * Maps WPF keyboard and mouse input onto the app's own types. The modifier keys held right now are
 * read from the keyboard through a fixed key-to-modifier table and can be combined into one bit
 * mask. Mouse buttons and wheel deltas become MouseKeyType values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

namespace JalbeDex.ApplicationCore.Helpers
{
	public static class DeviceHelper
	{
		/// <summary>
		/// Left and right variants map to the same flag, so holding both Ctrl keys adds Control
		/// twice to the list from GetPressedModifierKeys.
		/// </summary>
		public static List<(Key, ModifierKeys)> ModifierKeysMap { get; } = [
			new(Key.LeftCtrl, ModifierKeys.Control),
			new(Key.RightCtrl, ModifierKeys.Control),
			new(Key.LeftAlt, ModifierKeys.Alt),
			new(Key.RightAlt, ModifierKeys.Alt),
			new(Key.LeftShift, ModifierKeys.Shift),
			new(Key.RightShift, ModifierKeys.Shift),
			new(Key.LWin, ModifierKeys.Windows),
			new(Key.RWin, ModifierKeys.Windows),
		   ];

		public static Key[] AllModifiers { get; } = [
			Key.LeftCtrl, Key.RightCtrl,
			Key.LeftAlt, Key.RightAlt,
			Key.LeftShift, Key.RightShift,
			Key.LWin, Key.RWin
		];

		public static MouseKeyType GetMouseKey(MouseButton changedButton) => changedButton switch
		{
			MouseButton.Left   => MouseKeyType.LeftClick,
			MouseButton.Middle => MouseKeyType.MiddleClick,
			MouseButton.Right  => MouseKeyType.RightClick,
			MouseButton.XButton1 => MouseKeyType.XButton1,
			MouseButton.XButton2 => MouseKeyType.XButton2,
			_ => MouseKeyType.None
		};

		/// <summary>
		/// A delta of zero counts as ScrollDown.
		/// </summary>
		public static MouseKeyType GetMouseKey(int delta) => delta > 0 ? MouseKeyType.ScrollUp : MouseKeyType.ScrollDown;

		public static List<ModifierKeys> GetPressedModifierKeys()
		{
			var pressed = new List<ModifierKeys>();

			foreach (var (key, modifierKey) in ModifierKeysMap)
			{
				if (Keyboard.IsKeyDown(key))
				{
					pressed.Add(modifierKey);
				}
			}

			return pressed;
		}

		/// <summary>
		/// ORs the flag values together, so duplicates collapse: Control (2) twice plus Shift (4)
		/// gives 6, and an empty list gives 0.
		/// </summary>
		public static int MapModifierKeysToInt(IEnumerable<ModifierKeys> modKeys) => modKeys.Aggregate(0, (acc, k) => acc | (int)k);
	}
}
