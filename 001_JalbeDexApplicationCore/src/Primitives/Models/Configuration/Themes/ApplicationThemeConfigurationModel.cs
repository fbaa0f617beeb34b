/*
 * Wraps one ApplicationThemeType and gets Name on each read by mapping the type to a key through
 * TranslationKeyMapper.ApplicationThemeNames and looking that key up in L.
 */
namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.Themes;

using Enums.Configuration;
using Localization.Notifications;
using Utilities.Mappings;

public class ApplicationThemeConfigurationModel : DynamicLocalizedNotifyPropertyChangedBase
{
    private readonly ApplicationThemeType _type;

    [LocalizedProperty]
    public string Name => L[TranslationKeyMapper.ApplicationThemeNames[Type]];
    public ApplicationThemeType Type => _type;

    public ApplicationThemeConfigurationModel(ApplicationThemeType type)
    {
        _type = type;
    }
}
