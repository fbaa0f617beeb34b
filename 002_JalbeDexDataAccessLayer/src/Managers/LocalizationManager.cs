using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Services;

namespace JalbeDex.DataAccessLayer.Managers;

/// <summary>
/// Looks up a translation by the name of its key; a name that is no known key is returned as it is.
/// </summary>
public static class LocalizationManager
{
    public static string GetTranslation(string key)
        => Enum.TryParse(key, out TranslationKey translationKey) ? L.Instance[translationKey] : key;
}
