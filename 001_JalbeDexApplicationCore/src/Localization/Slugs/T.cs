namespace JalbeDex.ApplicationCore.Localization.Slugs;

/// <summary>
/// Slugs of the key and mouse-button labels that KeyMapper shows. No label wording exists in the repository,
/// so each slug holds the name of the WPF Key or MouseKeyType member it labels (written from KeyMapper).
/// </summary>
public static class T
{
    /// <summary>
    /// N holds the labels for keyboard keys and mouse buttons. Each getter returns a constant
    /// literal, so the shared instances hold no state.
    /// </summary>
    public static readonly NSlugs N = new();
    public static readonly KTSlugs KT = new();
    public static readonly IATCSlugs IATC = new();

    /// <summary>
    /// The property names are what callers read, and the values are the label text. A value can
    /// change without touching callers, but renaming a property breaks every reader.
    /// </summary>
    public sealed class NSlugs
    {
        /// <summary>
        /// None is the WPF Key name used when no key is set.
        /// </summary>
        public string N => "None";
        /// <summary>
        /// N1 to N7 label the mouse buttons and wheel directions, and the keyboard labels start at
        /// N8.
        /// </summary>
        public string N1 => "LeftClick";
        public string N2 => "RightClick";
        public string N3 => "MiddleClick";
        public string N4 => "ScrollUp";
        public string N5 => "ScrollDown";
        public string N6 => "XButton1";
        public string N7 => "XButton2";
        /// <summary>
        /// Back is the WPF name of the Backspace key.
        /// </summary>
        public string N8 => "Back";
        public string N9 => "Tab";
        public string N10 => "CapsLock";
        public string N11 => "Space";
        public string N12 => "PageUp";
        public string N13 => "PageDown";
        public string N14 => "End";
        public string N15 => "Home";
        public string N16 => "Left";
        public string N17 => "Up";
        public string N18 => "Right";
        public string N19 => "Down";
        public string N20 => "Print";
        public string N21 => "Delete";
        /// <summary>
        /// D0 to D9 are the digit row. The keypad digits are the separate NumPad0 to NumPad9 from
        /// N62.
        /// </summary>
        public string N22 => "D0";
        public string N23 => "D1";
        public string N24 => "D2";
        public string N25 => "D3";
        public string N26 => "D4";
        public string N27 => "D5";
        public string N28 => "D6";
        public string N29 => "D7";
        public string N30 => "D8";
        public string N31 => "D9";
        public string N32 => "A";
        public string N33 => "B";
        public string N34 => "C";
        public string N35 => "D";
        public string N36 => "E";
        public string N37 => "F";
        public string N38 => "G";
        public string N39 => "H";
        public string N40 => "I";
        public string N41 => "J";
        public string N42 => "K";
        public string N43 => "L";
        public string N44 => "M";
        public string N45 => "N";
        public string N46 => "O";
        public string N47 => "P";
        public string N48 => "Q";
        public string N49 => "R";
        public string N50 => "S";
        public string N51 => "T";
        public string N52 => "U";
        public string N53 => "V";
        public string N54 => "W";
        public string N55 => "X";
        public string N56 => "Y";
        public string N57 => "Z";
        public string N58 => "LWin";
        public string N59 => "RWin";
        public string N60 => "Apps";
        public string N61 => "Sleep";
        public string N62 => "NumPad0";
        public string N63 => "NumPad1";
        public string N64 => "NumPad2";
        public string N65 => "NumPad3";
        public string N66 => "NumPad4";
        public string N67 => "NumPad5";
        public string N68 => "NumPad6";
        public string N69 => "NumPad7";
        public string N70 => "NumPad8";
        public string N71 => "NumPad9";
        /// <summary>
        /// Multiply, Add, Subtract, Decimal and Divide are the keypad operator keys, not the
        /// main-row ones.
        /// </summary>
        public string N72 => "Multiply";
        public string N73 => "Add";
        public string N74 => "Subtract";
        public string N75 => "Decimal";
        public string N76 => "Divide";
        public string N77 => "F1";
        public string N78 => "F2";
        public string N79 => "F3";
        public string N80 => "F4";
        public string N81 => "F5";
        public string N82 => "F6";
        public string N83 => "F7";
        public string N84 => "F8";
        public string N85 => "F9";
        public string N86 => "F10";
        public string N87 => "F11";
        public string N88 => "F12";
        public string N89 => "NumLock";
        /// <summary>
        /// Scroll is the WPF name of Scroll Lock.
        /// </summary>
        public string N90 => "Scroll";
        public string N91 => "LeftShift";
        public string N92 => "RightShift";
        public string N93 => "LeftCtrl";
        public string N94 => "RightCtrl";
        public string N95 => "LeftAlt";
        public string N96 => "RightAlt";
        public string N97 => "Cancel";
        public string N98 => "Clear";
        public string N99 => "Pause";
        public string N100 => "Select";
        public string N101 => "Execute";
        /// <summary>
        /// The Oem entries are punctuation keys by position, so the character each one types
        /// depends on the keyboard layout.
        /// </summary>
        public string N103 => "OemPlus";
        public string N104 => "OemMinus";
        public string N105 => "OemComma";
        public string N106 => "OemPeriod";
        public string N107 => "OemQuestion";
        public string N108 => "OemTilde";
        public string N109 => "OemOpenBrackets";
        public string N110 => "OemPipe";
        public string N111 => "OemCloseBrackets";
        public string N112 => "OemQuotes";
        public string N113 => "Oem8";
        public string N114 => "OemBackslash";
        public string N115 => "ImeProcessed";
        public string N122 => "Attn";
        public string N123 => "CrSel";
        public string N124 => "ExSel";
        public string N125 => "EraseEof";
        public string N126 => "Play";
        public string N127 => "Zoom";
        public string N128 => "NoName";
        public string N129 => "Pa1";
        public string N130 => "OemClear";
        public string N134 => "Oem1";
        public string N156 => "LineFeed";
        public string N157 => "KanaMode";
        public string N158 => "JunjaMode";
        public string N159 => "FinalMode";
        public string N160 => "HanjaMode";
        /// <summary>
        /// The entries are not in keyboard order: Escape comes after the IME keys, not with the
        /// editing keys.
        /// </summary>
        public string N161 => "Escape";
        public string N162 => "ImeConvert";
        public string N163 => "ImeNonConvert";
        public string N164 => "ImeAccept";
        public string N165 => "ImeModeChange";
        public string N166 => "PrintScreen";
        public string N167 => "Help";
        public string N168 => "Separator";
        public string N169 => "F13";
        public string N170 => "F14";
        public string N171 => "F15";
        public string N172 => "F16";
        public string N173 => "F17";
        public string N174 => "F18";
        public string N175 => "F19";
        public string N176 => "F20";
        public string N177 => "F21";
        public string N178 => "F22";
        public string N179 => "F23";
        public string N180 => "F24";
        public string N181 => "BrowserBack";
        public string N182 => "BrowserForward";
        public string N183 => "BrowserRefresh";
        public string N184 => "BrowserStop";
        public string N185 => "BrowserSearch";
        public string N186 => "BrowserFavorites";
        public string N187 => "BrowserHome";
        public string N188 => "VolumeMute";
        public string N189 => "VolumeDown";
        public string N190 => "VolumeUp";
        public string N191 => "MediaNextTrack";
        public string N192 => "MediaPreviousTrack";
        public string N193 => "MediaStop";
        public string N194 => "MediaPlayPause";
        public string N195 => "LaunchMail";
        public string N196 => "SelectMedia";
        public string N197 => "LaunchApplication1";
        public string N198 => "LaunchApplication2";
        /// <summary>
        /// System is the key WPF reports while Alt is held, not a physical key of its own.
        /// </summary>
        public string N199 => "System";
    }

    /// <summary>
    /// Enter and Insert live in KT and IATC rather than N, so code that walks every key label has
    /// to read these two as well.
    /// </summary>
    public sealed class KTSlugs
    {
        public string KTC36 => "Enter";
    }

    public sealed class IATCSlugs
    {
        public string IATC7 => "Insert";
    }
}
