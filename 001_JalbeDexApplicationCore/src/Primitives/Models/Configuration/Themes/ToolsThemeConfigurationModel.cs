/*
 * Holds one editable tools theme: a name, an identity Guid, a type and a map from colour type to
 * hex code. EditColor writes a colour and sets IsEdited, which nothing in this class clears.
 */
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.Themes;

using Enums.Configuration;

public class ToolsThemeConfigurationModel : NotifyPropertyChangedBase
{
    public string Name
    {
        get => GetProperty(ref _name);
        set => SetProperty(ref _name, value);
    }

    public bool IsEdited { get => _isEdited; set => _isEdited = value; }
    public Guid Guid { get; }
    public ThemeType Type { get; set; }

    private bool _isEdited;
    private string _name = string.Empty;

    private readonly Dictionary<ThemeColorType, string> _hexDictionary = [];
    private readonly Dictionary<ThemeColorType, string> _backupHexDictionary = [];

    public ToolsThemeConfigurationModel(Guid? guid = null)
    {
        // With no guid passed, each new model gets a fresh one.
        Guid = guid ?? Guid.NewGuid();
    }

    public void EditColor(ThemeColorType type, string hexCode)
    {
        _hexDictionary[type] = hexCode;
        IsEdited = true;
    }

    /// <summary>
    /// Both properties return the model's own dictionaries, so callers change them in place.
    /// </summary>
    public Dictionary<ThemeColorType, string> HexDictionary => _hexDictionary;
    public Dictionary<ThemeColorType, string> BackupHexDictionary => _backupHexDictionary;
}
