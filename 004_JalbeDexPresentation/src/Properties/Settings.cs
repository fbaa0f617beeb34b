using System.Configuration;

namespace JalbeDex.Presentation.Properties;

/// <summary>
/// User settings kept between runs in the per-user configuration file: the remembered sign-in, the
/// saved window and tab state, drawings, indicators and favourite drawing tools.
/// </summary>
internal sealed class Settings : ApplicationSettingsBase
{
    /// <summary>
    /// One shared instance, wrapped by Synchronized so calls from several threads are serialized.
    /// </summary>
    public static Settings Default { get; } = (Settings)Synchronized(new Settings());

    /// <summary>
    /// Changes outlive the run only once Save is called on the settings.
    /// </summary>
    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string RefreshToken
    {
        // The indexer key must equal the property name, or the attribute-defined setting is not
        // found.
        get => (string)this[nameof(RefreshToken)];
        set => this[nameof(RefreshToken)] = value;
    }

    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string LastLoggedEmail
    {
        get => (string)this[nameof(LastLoggedEmail)];
        set => this[nameof(LastLoggedEmail)] = value;
    }

    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string ApplicationStateSaveModel
    {
        get => (string)this[nameof(ApplicationStateSaveModel)];
        set => this[nameof(ApplicationStateSaveModel)] = value;
    }

    /// <summary>
    /// Starts as FileNames.DefaultSettings rather than empty, which marks a value never written.
    /// </summary>
    [UserScopedSetting]
    [DefaultSettingValue(FileNames.DefaultSettings)]
    public string SavedIndicators
    {
        get => (string)this[nameof(SavedIndicators)];
        set => this[nameof(SavedIndicators)] = value;
    }

    [UserScopedSetting]
    [DefaultSettingValue(FileNames.DefaultSettings)]
    public string DrawnFigures
    {
        get => (string)this[nameof(DrawnFigures)];
        set => this[nameof(DrawnFigures)] = value;
    }

    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string FavoriteFiguresJSON
    {
        get => (string)this[nameof(FavoriteFiguresJSON)];
        set => this[nameof(FavoriteFiguresJSON)] = value;
    }
}
