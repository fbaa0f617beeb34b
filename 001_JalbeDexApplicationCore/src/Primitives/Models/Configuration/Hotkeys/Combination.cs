/*
 * Value record pairing a key with an optional integer modifiers value.
 */
using System.Windows.Input;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;

public record struct Combination(Key Key = Key.None, int? Modifiers = null);
