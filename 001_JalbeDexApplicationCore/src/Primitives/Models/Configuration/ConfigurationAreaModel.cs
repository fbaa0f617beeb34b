/*
 * Holds one configuration area: two keys fixed at construction, which Name and GroupName look up
 * in L on every read, and a settable Type.
 */
namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration;

using Enums.Configuration;
using Localization.Enums;
using Localization.Notifications;

public class ConfigurationAreaModel : DynamicLocalizedNotifyPropertyChangedBase
{
    /// <summary>
    /// The key is kept instead of the looked-up text, so each read of Name goes through L again.
    /// </summary>
    private TranslationKey _nameTranslationKey;
    private TranslationKey _groupTranslationKey;

    [LocalizedProperty]
    public string Name => L[_nameTranslationKey];

    [LocalizedProperty]
    public string GroupName => L[_groupTranslationKey];

    public ConfigurationAreaType Type { get; set; }

    public ConfigurationAreaModel(TranslationKey nameTranslationKey, TranslationKey groupTranslationKey)
    {
        _nameTranslationKey = nameTranslationKey;
        _groupTranslationKey = groupTranslationKey;
    }
}
