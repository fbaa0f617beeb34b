/*
 * Wraps one ChartPosition fixed at construction; Name maps it to a key through
 * TranslationKeyMapper.ChartPositionNames and looks that key up in L on each read.
 */
namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.Workspace;

using Localization.Notifications;
using Enums.Configuration;
using Utilities.Mappings;

public class ChartPositionConfigurationModel : DynamicLocalizedNotifyPropertyChangedBase
{
    public readonly ChartPosition Type;

    public ChartPositionConfigurationModel(ChartPosition type)
    {
        Type = type;
    }

    public string Name => L[TranslationKeyMapper.ChartPositionNames[Type]];
}
