/*
 * Wraps one MouseResponseType value and derives a display name from its entry in the translation
 * key mapper.
 */
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Generic;

public class MouseResponseTypeConfigurationModel : DynamicLocalizedNotifyPropertyChangedBase
{
    public readonly MouseResponseType Type;
    public MouseResponseTypeConfigurationModel(MouseResponseType type)
    {
        Type = type;
    }

    /// <summary>
    /// Computed on each read rather than stored.
    /// </summary>
    public string Name => L[TranslationKeyMapper.MouseResponseTypeNames[Type]];
}
