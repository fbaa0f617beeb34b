/*
 * Wraps one SlTpPnlBadgeDisplayMode value and derives its display name through the translation key
 * mapper.
 */
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Generic;

public class SlTpPnlBadgeDisplayModeConfigurationModel : DynamicLocalizedNotifyPropertyChangedBase
{
    public readonly SlTpPnlBadgeDisplayMode Type;
    public SlTpPnlBadgeDisplayModeConfigurationModel(SlTpPnlBadgeDisplayMode type)
    {
        Type = type;
    }

    /// <summary>
    /// Recomputed on each read from the key that the mapper holds for Type.
    /// </summary>
    public string Name => L[TranslationKeyMapper.SlTpPnlBadgeDisplayModeNames[Type]];
}
