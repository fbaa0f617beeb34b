/*
 * Holds a font type and a font family name, each set once through required init properties; Name
 * returns FontFamilyName, and nothing here raises a change notification.
 */
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.Themes;

using Enums.Configuration;

public class FontFamilyConfigurationModel : NotifyPropertyChangedBase
{
    private readonly FontType _fontType;
    private readonly string _fontFamilyName;

    public required FontType FontType
    {
        get => _fontType;
        init => _fontType = value;
    }

    public required string FontFamilyName
    {
        get => _fontFamilyName;
        init => _fontFamilyName = value;
    }

    public string Name => FontFamilyName;
}
