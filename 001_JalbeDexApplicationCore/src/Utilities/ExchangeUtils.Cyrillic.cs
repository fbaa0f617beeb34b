namespace JalbeDex.ApplicationCore.Utilities;

public static partial class ExchangeUtils
{
    /// <summary>
    /// True when the text holds a letter of the Cyrillic block (U+0400–U+04FF), as a symbol search
    /// typed on a Russian keyboard layout does.
    /// </summary>
    public static bool ContainsCyrillicChar(string text)
    {
        foreach (var c in text)
        {
            if (c is >= '\u0400' and <= '\u04FF')
                return true;
        }

        return false;
    }
}
