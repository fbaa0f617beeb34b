/*
 * Builds two lookup tables, one for mouse buttons and one for WPF keyboard keys, that turn each
 * input value into a display label fetched through L.S from a localization slug. Both tables are
 * static readonly fields filled by collection initializers when the class is first used, and the
 * two public properties hand out those same Dictionary instances. Each label is fetched once at
 * that point and stored as a plain string, so it holds whatever L.S returned at type
 * initialization and is not fetched again later. Entries are added through Dictionary.Add, so a
 * repeated key makes type initialization throw and leaves the class unusable.
 */
using System.Collections.Generic;
using System.Windows.Input;
using JalbeDex.ApplicationCore.Localization;
using JalbeDex.ApplicationCore.Localization.Services;
using JalbeDex.ApplicationCore.Localization.Slugs;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

namespace JalbeDex.ApplicationCore.Utilities;

/// <summary>
/// Provides mapping functions between <see cref="Key"/>/<see cref="MouseKeyType"/> values and their human-readable string representations.
/// This class handles the conversion of low-level keyboard and mouse input identifiers into user-friendly labels and strings that can be displayed in the UI or used in configuration (e.g., for storing user preferences or parsing input settings).
/// </summary>
public static class KeyMapper
{
    /// <summary>
    /// Returns the live mouse table itself rather than a copy, so any Add, Remove or indexer write
    /// by one caller changes the labels every other caller sees. Reading a value missing from the
    /// table with the indexer throws KeyNotFoundException, while TryGetValue returns false instead.
    /// </summary>
    public static Dictionary<MouseKeyType, string> MouseKeyToStringDict => mouseKeyToStringDict;

    /// <summary>
    /// Follows the same shared-instance rule as the mouse table. Keys left out of the initializer
    /// below, such as Key.AbntC1 or Key.DeadCharProcessed, have no label: the indexer throws
    /// KeyNotFoundException for them and TryGetValue returns false.
    /// </summary>
    public static Dictionary<Key, string> KeyToStringDict => keyToStringDict;

    /// <summary>
    /// MouseKeyType.None uses the same slug as Key.None in the keyboard table, so the two None
    /// entries carry the same label. Static fields initialize in text order, and the properties
    /// above read the fields only when called, so their position before these fields does no harm.
    /// </summary>
    private static readonly Dictionary<MouseKeyType, string> mouseKeyToStringDict =
        new()
        {
            { MouseKeyType.None, L.S(T.N.N) },
            { MouseKeyType.LeftClick, L.S(T.N.N1) },
            { MouseKeyType.RightClick, L.S(T.N.N2) },
            { MouseKeyType.MiddleClick, L.S(T.N.N3) },
            { MouseKeyType.ScrollUp, L.S(T.N.N4) },
            { MouseKeyType.ScrollDown, L.S(T.N.N5) },
            { MouseKeyType.XButton1, L.S(T.N.N6) },
            { MouseKeyType.XButton2, L.S(T.N.N7) }
        };

    /// <summary>
    /// WPF gives several Key names the same numeric value. Return equals Enter, Capital equals
    /// CapsLock, Prior and Next equal PageUp and PageDown, Snapshot equals PrintScreen, HangulMode
    /// equals KanaMode, KanjiMode equals HanjaMode, OemSemicolon equals Oem1, Oem2 equals
    /// OemQuestion and Oem102 equals OemBackslash. A lookup by an alias therefore finds the entry
    /// listed under its twin, and adding the alias as its own entry would be a duplicate key that
    /// makes type initialization throw. Enter and Insert take their slugs from groups other than
    /// T.N, while every other entry uses T.N.
    /// </summary>
    private static readonly Dictionary<Key, string> keyToStringDict =
        new()
        {
            { Key.None, L.S(T.N.N) },
            { Key.Cancel, L.S(T.N.N97) },
            { Key.Back, L.S(T.N.N8) },
            { Key.Tab, L.S(T.N.N9) },
            { Key.LineFeed, L.S(T.N.N156) },
            { Key.Clear, L.S(T.N.N98) },
            { Key.Enter, L.S(T.KT.KTC36) },
            { Key.Pause, L.S(T.N.N99) },
            { Key.CapsLock, L.S(T.N.N10) },
            { Key.KanaMode, L.S(T.N.N157) },
            { Key.JunjaMode, L.S(T.N.N158) },
            { Key.FinalMode, L.S(T.N.N159) },
            { Key.HanjaMode, L.S(T.N.N160) },
            { Key.Escape, L.S(T.N.N161) },
            { Key.ImeConvert, L.S(T.N.N162) },
            { Key.ImeNonConvert, L.S(T.N.N163) },
            { Key.ImeAccept, L.S(T.N.N164) },
            { Key.ImeModeChange, L.S(T.N.N165) },
            { Key.Space, L.S(T.N.N11) },
            { Key.PageUp, L.S(T.N.N12) },
            { Key.PageDown, L.S(T.N.N13) },
            { Key.End, L.S(T.N.N14) },
            { Key.Home, L.S(T.N.N15) },
            { Key.Left, L.S(T.N.N16) },
            { Key.Up, L.S(T.N.N17) },
            { Key.Right, L.S(T.N.N18) },
            { Key.Down, L.S(T.N.N19) },
            { Key.Select, L.S(T.N.N100) },
            { Key.Print, L.S(T.N.N20) },
            { Key.Execute, L.S(T.N.N101) },
            { Key.PrintScreen, L.S(T.N.N166) },
            { Key.Insert, L.S(T.IATC.IATC7) },
            { Key.Delete, L.S(T.N.N21) },
            { Key.Help, L.S(T.N.N167) },
            { Key.D0, L.S(T.N.N22) },
            { Key.D1, L.S(T.N.N23) },
            { Key.D2, L.S(T.N.N24) },
            { Key.D3, L.S(T.N.N25) },
            { Key.D4, L.S(T.N.N26) },
            { Key.D5, L.S(T.N.N27) },
            { Key.D6, L.S(T.N.N28) },
            { Key.D7, L.S(T.N.N29) },
            { Key.D8, L.S(T.N.N30) },
            { Key.D9, L.S(T.N.N31) },
            { Key.A, L.S(T.N.N32) },
            { Key.B, L.S(T.N.N33) },
            { Key.C, L.S(T.N.N34) },
            { Key.D, L.S(T.N.N35) },
            { Key.E, L.S(T.N.N36) },
            { Key.F, L.S(T.N.N37) },
            { Key.G, L.S(T.N.N38) },
            { Key.H, L.S(T.N.N39) },
            { Key.I, L.S(T.N.N40) },
            { Key.J, L.S(T.N.N41) },
            { Key.K, L.S(T.N.N42) },
            { Key.L, L.S(T.N.N43) },
            { Key.M, L.S(T.N.N44) },
            { Key.N, L.S(T.N.N45) },
            { Key.O, L.S(T.N.N46) },
            { Key.P, L.S(T.N.N47) },
            { Key.Q, L.S(T.N.N48) },
            { Key.R, L.S(T.N.N49) },
            { Key.S, L.S(T.N.N50) },
            { Key.T, L.S(T.N.N51) },
            { Key.U, L.S(T.N.N52) },
            { Key.V, L.S(T.N.N53) },
            { Key.W, L.S(T.N.N54) },
            { Key.X, L.S(T.N.N55) },
            { Key.Y, L.S(T.N.N56) },
            { Key.Z, L.S(T.N.N57) },
            { Key.LWin, L.S(T.N.N58) },
            { Key.RWin, L.S(T.N.N59) },
            { Key.Apps, L.S(T.N.N60) },
            { Key.Sleep, L.S(T.N.N61) },
            { Key.NumPad0, L.S(T.N.N62) },
            { Key.NumPad1, L.S(T.N.N63) },
            { Key.NumPad2, L.S(T.N.N64) },
            { Key.NumPad3, L.S(T.N.N65) },
            { Key.NumPad4, L.S(T.N.N66) },
            { Key.NumPad5, L.S(T.N.N67) },
            { Key.NumPad6, L.S(T.N.N68) },
            { Key.NumPad7, L.S(T.N.N69) },
            { Key.NumPad8, L.S(T.N.N70) },
            { Key.NumPad9, L.S(T.N.N71) },
            { Key.Multiply, L.S(T.N.N72) },
            { Key.Add, L.S(T.N.N73) },
            { Key.Separator, L.S(T.N.N168) },
            { Key.Subtract, L.S(T.N.N74) },
            { Key.Decimal, L.S(T.N.N75) },
            { Key.Divide, L.S(T.N.N76) },
            { Key.F1, L.S(T.N.N77) },
            { Key.F2, L.S(T.N.N78) },
            { Key.F3, L.S(T.N.N79) },
            { Key.F4, L.S(T.N.N80) },
            { Key.F5, L.S(T.N.N81) },
            { Key.F6, L.S(T.N.N82) },
            { Key.F7, L.S(T.N.N83) },
            { Key.F8, L.S(T.N.N84) },
            { Key.F9, L.S(T.N.N85) },
            { Key.F10, L.S(T.N.N86) },
            { Key.F11, L.S(T.N.N87) },
            { Key.F12, L.S(T.N.N88) },
            { Key.F13, L.S(T.N.N169) },
            { Key.F14, L.S(T.N.N170) },
            { Key.F15, L.S(T.N.N171) },
            { Key.F16, L.S(T.N.N172) },
            { Key.F17, L.S(T.N.N173) },
            { Key.F18, L.S(T.N.N174) },
            { Key.F19, L.S(T.N.N175) },
            { Key.F20, L.S(T.N.N176) },
            { Key.F21, L.S(T.N.N177) },
            { Key.F22, L.S(T.N.N178) },
            { Key.F23, L.S(T.N.N179) },
            { Key.F24, L.S(T.N.N180) },
            { Key.NumLock, L.S(T.N.N89) },
            { Key.Scroll, L.S(T.N.N90) },
            { Key.LeftShift, L.S(T.N.N91) },
            { Key.RightShift, L.S(T.N.N92) },
            { Key.LeftCtrl, L.S(T.N.N93) },
            { Key.RightCtrl, L.S(T.N.N94) },
            { Key.LeftAlt, L.S(T.N.N95) },
            { Key.RightAlt, L.S(T.N.N96) },
            { Key.BrowserBack, L.S(T.N.N181) },
            { Key.BrowserForward, L.S(T.N.N182) },
            { Key.BrowserRefresh, L.S(T.N.N183) },
            { Key.BrowserStop, L.S(T.N.N184) },
            { Key.BrowserSearch, L.S(T.N.N185) },
            { Key.BrowserFavorites, L.S(T.N.N186) },
            { Key.BrowserHome, L.S(T.N.N187) },
            { Key.VolumeMute, L.S(T.N.N188) },
            { Key.VolumeDown, L.S(T.N.N189) },
            { Key.VolumeUp, L.S(T.N.N190) },
            { Key.MediaNextTrack, L.S(T.N.N191) },
            { Key.MediaPreviousTrack, L.S(T.N.N192) },
            { Key.MediaStop, L.S(T.N.N193) },
            { Key.MediaPlayPause, L.S(T.N.N194) },
            { Key.LaunchMail, L.S(T.N.N195) },
            { Key.SelectMedia, L.S(T.N.N196) },
            { Key.LaunchApplication1, L.S(T.N.N197) },
            { Key.LaunchApplication2, L.S(T.N.N198) },
            { Key.Oem1, L.S(T.N.N134) },
            { Key.OemPlus, L.S(T.N.N103) },
            { Key.OemComma, L.S(T.N.N105) },
            { Key.OemMinus, L.S(T.N.N104) },
            { Key.OemPeriod, L.S(T.N.N106) },
            { Key.OemQuestion, L.S(T.N.N107) },
            { Key.OemTilde, L.S(T.N.N108) },
            { Key.OemOpenBrackets, L.S(T.N.N109) },
            { Key.OemPipe, L.S(T.N.N110) },
            { Key.OemCloseBrackets, L.S(T.N.N111) },
            { Key.OemQuotes, L.S(T.N.N112) },
            { Key.Oem8, L.S(T.N.N113) },
            { Key.OemBackslash, L.S(T.N.N114) },
            { Key.ImeProcessed, L.S(T.N.N115) },
            { Key.System, L.S(T.N.N199) },
            { Key.Attn, L.S(T.N.N122) },
            { Key.CrSel, L.S(T.N.N123) },
            { Key.ExSel, L.S(T.N.N124) },
            { Key.EraseEof, L.S(T.N.N125) },
            { Key.Play, L.S(T.N.N126) },
            { Key.Zoom, L.S(T.N.N127) },
            { Key.NoName, L.S(T.N.N128) },
            { Key.Pa1, L.S(T.N.N129) },
            { Key.OemClear, L.S(T.N.N130) }
        };
}
