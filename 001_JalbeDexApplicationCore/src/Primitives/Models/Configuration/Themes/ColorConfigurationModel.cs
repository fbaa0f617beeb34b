/*
 * Binds one colour of a ToolsTheme for editing. HexCode reads and writes the theme's entry for the
 * colour type, and SelectedColor converts that same value to and from a Color. The model keeps no
 * copy of the colour, so NotifyThemeChanged must be called when the theme changes by other means.
 */
namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.Themes;

using Enums.Configuration;
using Localization.Enums;
using Localization.Notifications;
using Utilities;
using Configurations.Themes;
using System.Windows.Media;

public class ColorConfigurationModel : NotifyPropertyChangedBase
{
    public readonly ToolsTheme ToolsTheme;

    private readonly ThemeAreaType _areaType;
    private readonly TranslationKey _nameTranslationKey;
    private ThemeColorType _type;

    [LocalizedProperty]
    public string Name => L[_nameTranslationKey];

    public string HexCode
    {
        get => ToolsTheme.HexDictionary[_type];
        set
        {
            // An unchanged value returns early, so EditColor is not called and no change is
            // raised.
            if (ToolsTheme.HexDictionary[_type] == value)
                return;

            ToolsTheme.EditColor(_type, _areaType, value);
            OnPropertyChanged(nameof(HexCode));
        }
    }

    /// <summary>
    /// The colour picker's view of HexCode; setting it writes the picked colour through HexCode.
    /// </summary>
    public Color SelectedColor
    {
        get => (Color)ColorConverter.ConvertFromString(HexCode);
        set
        {
            HexCode = value.ToString();
            // Setting HexCode raises only HexCode, so SelectedColor is raised here; Color.ToString
            // gives the #AARRGGBB form, e.g. #FF112233.
            OnPropertyChanged(nameof(SelectedColor));
        }
    }

    public ColorConfigurationModel(ThemeColorType type, ThemeAreaType areaType, TranslationKey nameTranslationKey, ToolsTheme toolsTheme)
    {
        ToolsTheme = toolsTheme;
        _type = type;
        _areaType = areaType;
        _nameTranslationKey = nameTranslationKey;
    }

    public void NotifyThemeChanged()
    {
        OnPropertyChanged(nameof(HexCode));
        OnPropertyChanged(nameof(SelectedColor));
    }
}
