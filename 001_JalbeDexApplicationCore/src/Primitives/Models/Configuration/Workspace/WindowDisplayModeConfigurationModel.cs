/*
 * Wraps one WindowDisplayMode fixed at construction; Name maps it to a key through
 * TranslationKeyMapper.WindowDisplayModeNames and looks that key up in L on each read.
 */
namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.Workspace;

using Localization.Notifications;
using Utilities.Mappings;
using Enums.Configuration;

public class WindowDisplayModeConfigurationModel : DynamicLocalizedNotifyPropertyChangedBase
{
    public readonly WindowDisplayMode Type;

    public WindowDisplayModeConfigurationModel(WindowDisplayMode type)
    {
        Type = type;
    }

    public string Name => L[TranslationKeyMapper.WindowDisplayModeNames[Type]];
}
