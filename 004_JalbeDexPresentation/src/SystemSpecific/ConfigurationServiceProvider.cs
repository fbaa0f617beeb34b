/*
 * Persists the application's settings as two indented JSON files in the per-user save directory:
 * Configuration.pfconf holds the shared configuration and Data.pfdata holds the machine-local
 * data. Save merges each incoming section over what is already on disk, so a null section leaves
 * the stored one untouched. Load reads both files, upgrades a configuration file whose Version
 * differs from ConfigurationDTO.ActualVersion through the legacy V1, V2 and V3 DTOs, and caches
 * the result together with the migration flags for later calls. Import and Export move only the
 * Configuration part to or from an arbitrary file. Every read goes through
 * TryDeserializeConfiguration, which turns parse errors into null.
 */
using System.IO;
using System.Text.Json;
using System.Windows;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Protection;
using JalbeDex.ApplicationCore.Services.Save;

namespace JalbeDex.Presentation.SystemSpecific;

public class ConfigurationServiceProvider : IConfigurationServiceProvider
{
    private readonly ILogger<ConfigurationServiceProvider> _logger;
    private readonly IProtectionService _protectionService;
    /// <summary>
    /// These three fields are set at the end of the first Load that finds a save path. Later Load
    /// calls return them instead of reading the disk again, so callers get the same DTO and HashSet
    /// instances every time.
    /// </summary>
    private bool _shouldMigrate = false;
    private HashSet<SavableConfigurationType> _areasToMigrate = new();
    private AggregateConfigurationDTO? _loadedAggregateConfigurationDTO = null;

    // Configuration
    private const string ConfigurationFileName = "Configuration.pfconf";
    /// <summary>
    /// Holds LocalConfigurationDTO data, such as exchange credentials and drawings, which Export
    /// never writes out.
    /// </summary>
    private const string LocalConfigurationFileName = "Data.pfdata";

    /// <summary>
    /// Null means no save location is available. Save then writes nothing, and Load returns empty
    /// defaults without caching them, so a later Load tries again.
    /// </summary>
    private static string? GetSavePath()
    {
        return UserConfigPathProvider.GetSavePath();
    }

    public ConfigurationServiceProvider(
        ILogger<ConfigurationServiceProvider> logger,
        IProtectionService protectionService)
    {
        _logger = logger;
        _protectionService = protectionService;

        _logger.LogInformation("Initialized ConfigurationServiceProvider");
    }

    /// <summary>
    /// Reads version.yml from the process's current directory and returns its Product entry. A
    /// missing file, a missing key, or any read or parse error yields an empty string instead of an
    /// exception.
    /// </summary>
    public string GetApplicationVersion()
    {
        try
        {
            if (File.Exists("version.yml"))
            {
                string versionYml = File.ReadAllText("version.yml");
                Dictionary<string, string> versionInfo = DeserializeVersion(versionYml);

                return versionInfo.GetValueOrDefault("Product", string.Empty);
            }

            return string.Empty;
        }
        catch
        {
            _logger.LogError("An error occurred during the reading of version.yml");
            return string.Empty;
        }
    }

    /// <summary>
    /// Writes both files as read-merge-write: each file's current contents are loaded first, so
    /// sections the caller left null are kept. Version is the only field copied unconditionally.
    /// For example, if dto.Configuration.ChartConfiguration is null but the file already holds a
    /// chart section, that section is written back unchanged, while a non-null ThemeConfiguration
    /// replaces the stored one. Save does not touch the cache Load keeps, so a later Load still
    /// returns the DTO from its first call.
    /// </summary>
    public void Save(AggregateConfigurationDTO dto)
    {
        string? savePath = GetSavePath();
        if (savePath is null) return;

        if (!Directory.Exists(savePath))
        {
            if (savePath != null) Directory.CreateDirectory(savePath);
        }

        JsonSerializerOptions options = new()
        {
            WriteIndented = true
        };

        // Configuration.pfconf
        string configPath = Path.Combine(savePath, ConfigurationFileName);
        ConfigurationDTO serverConfig = dto.Configuration;

        ConfigurationDTO configDTO;
        if (File.Exists(configPath))
        {
            string readConfigJson = File.ReadAllText(configPath);
            // A corrupt file falls back to a fresh DTO, so its old sections are not carried into
            // this write, but the save still goes ahead.
            configDTO = TryDeserializeConfiguration<ConfigurationDTO>(readConfigJson) ?? new ConfigurationDTO();
        }
        else
        {
            configDTO = new ConfigurationDTO();
        }

        configDTO.Version = serverConfig.Version;

        configDTO.AppearanceConfiguration = serverConfig.AppearanceConfiguration ?? configDTO.AppearanceConfiguration;
        configDTO.LanguageConfiguration = serverConfig.LanguageConfiguration ?? configDTO.LanguageConfiguration;
        configDTO.OrderBookConfiguration = serverConfig.OrderBookConfiguration ?? configDTO.OrderBookConfiguration;
        configDTO.OrderBookPairsConfiguration = serverConfig.OrderBookPairsConfiguration ?? configDTO.OrderBookPairsConfiguration;
        configDTO.ChartConfiguration = serverConfig.ChartConfiguration ?? configDTO.ChartConfiguration;
        configDTO.HotkeyConfiguration = serverConfig.HotkeyConfiguration ?? configDTO.HotkeyConfiguration;
        configDTO.ThemeConfiguration = serverConfig.ThemeConfiguration ?? configDTO.ThemeConfiguration;
        configDTO.ScreenerConfiguration = serverConfig.ScreenerConfiguration ?? configDTO.ScreenerConfiguration;
        configDTO.CerberusGenericConfiguration = serverConfig.CerberusGenericConfiguration ?? configDTO.CerberusGenericConfiguration;
        configDTO.WatchlistConfiguration = serverConfig.WatchlistConfiguration ?? configDTO.WatchlistConfiguration;

        string configJson = JsonSerializer.Serialize(configDTO, options);
        File.WriteAllText(configPath, configJson);

        // Data.pfdata
        string localConfigPath = Path.Combine(savePath, LocalConfigurationFileName);
        LocalConfigurationDTO localConfig = dto.LocalConfiguration;

        LocalConfigurationDTO localConfigDTO;
        if (File.Exists(localConfigPath))
        {
            string readLocalConfigJson = File.ReadAllText(localConfigPath);
            localConfigDTO = TryDeserializeConfiguration<LocalConfigurationDTO>(readLocalConfigJson) ?? new LocalConfigurationDTO();
        }
        else
        {
            localConfigDTO = new LocalConfigurationDTO();
        }

        // Same merge rule as Configuration.pfconf: the version comes from the caller, and every
        // other section is replaced only when the caller supplies a non-null value.
        localConfigDTO.Version = localConfig.Version;

        localConfigDTO.ExchangeCredentials = localConfig.ExchangeCredentials ?? localConfigDTO.ExchangeCredentials;
        localConfigDTO.AvailabilityConfiguration = localConfig.AvailabilityConfiguration ?? localConfigDTO.AvailabilityConfiguration;
        localConfigDTO.SoundsConfiguration = localConfig.SoundsConfiguration ?? localConfigDTO.SoundsConfiguration;
        localConfigDTO.WatchlistPairsConfiguration = localConfig.WatchlistPairsConfiguration ?? localConfigDTO.WatchlistPairsConfiguration;
        localConfigDTO.Drawings = localConfig.Drawings ?? localConfigDTO.Drawings;
        localConfigDTO.FontFamilyConfiguration = localConfig.FontFamilyConfiguration ?? localConfigDTO.FontFamilyConfiguration;
        localConfigDTO.TimeConfiguration = localConfig.TimeConfiguration ?? localConfigDTO.TimeConfiguration;

        localConfigDTO.WorkspaceConfiguration = localConfig.WorkspaceConfiguration ?? localConfigDTO.WorkspaceConfiguration;
        localConfigDTO.OverlayClocksConfiguration = localConfig.OverlayClocksConfiguration ?? localConfigDTO.OverlayClocksConfiguration;
        localConfigDTO.McpLocalConfiguration = localConfig.McpLocalConfiguration ?? localConfigDTO.McpLocalConfiguration;

        localConfigDTO.ChartHeatmapPairFiltersConfiguration = localConfig.ChartHeatmapPairFiltersConfiguration ??
                                                              localConfigDTO.ChartHeatmapPairFiltersConfiguration;

        localConfigDTO.ChartTradingPanelGenericConfiguration = localConfig.ChartTradingPanelGenericConfiguration ??
                                                               localConfigDTO.ChartTradingPanelGenericConfiguration;
        localConfigDTO.ChartTradingPanelThemeConfiguration = localConfig.ChartTradingPanelThemeConfiguration ??
                                                             localConfigDTO.ChartTradingPanelThemeConfiguration;

        string localConfigJson = JsonSerializer.Serialize(localConfigDTO, options);
        File.WriteAllText(localConfigPath, localConfigJson);
    }

    /// <summary>
    /// Missing files produce default DTOs, and a file that fails to parse is treated the same way.
    /// After the first call that finds a save path, the out values and the result come from the
    /// cached fields.
    /// </summary>
    public AggregateConfigurationDTO Load(out bool shouldMigrate, out HashSet<SavableConfigurationType> areasToMigrate)
    {
        if (_loadedAggregateConfigurationDTO != null)
        {
            shouldMigrate = _shouldMigrate;
            areasToMigrate = _areasToMigrate;

            return _loadedAggregateConfigurationDTO;
        }

        AggregateConfigurationDTO aggregateConfigurationDTO = new();
        shouldMigrate = false;
        areasToMigrate = new();

        string? savePath = GetSavePath();
        if (savePath is null)
        {
            return aggregateConfigurationDTO;
        }

        string configPath = Path.Combine(savePath, ConfigurationFileName);
        string localConfigPath = Path.Combine(savePath, LocalConfigurationFileName);

        ConfigurationDTO? configDTO = null;
        LocalConfigurationDTO? localConfigDTO = null;

        string? configJson = null;
        string? localConfigJson = null;

        if (File.Exists(configPath))
        {
            configJson = File.ReadAllText(configPath);
            configDTO = TryDeserializeConfiguration<ConfigurationDTO>(configJson) ?? new ConfigurationDTO();
        }
        else
        {
            configDTO = new ConfigurationDTO();
        }

        if (File.Exists(localConfigPath))
        {
            localConfigJson = File.ReadAllText(localConfigPath);
            localConfigDTO = TryDeserializeConfiguration<LocalConfigurationDTO>(localConfigJson) ?? new LocalConfigurationDTO();
        }
        else
        {
            localConfigDTO = new LocalConfigurationDTO();
        }

        // Legacy migration check
        if (configDTO.Version != ConfigurationDTO.ActualVersion && configJson is not null)
        {
            bool migratedFromV3 = false;

            // Version 3 upgrades directly to the current DTO. The changed areas are collected so
            // callers know which sections to save again.
            if (configDTO.Version == 3)
            {
                if (TryDeserializeConfiguration<LegacyV3ConfigurationDTO>(configJson) is { } legacyV3ConfigurationDTO)
                {
                    configDTO = legacyV3ConfigurationDTO.MigrateFromLegacyV3(out HashSet<SavableConfigurationType> changedAreas);
                    areasToMigrate.UnionWith(changedAreas);
                    shouldMigrate = true;
                    migratedFromV3 = true;
                }
            }

            // Versions 1 and 2 share one path: a V1 file is first lifted to the V2 shape, then the
            // V2 DTO, however it was obtained, is upgraded to the current one. For example, a
            // Version 1 file passes through MigrateFromLegacyV1 and then MigrateFromLegacyV2, and
            // areasToMigrate gets the union of both change sets.
            if (!migratedFromV3)
            {
                LegacyV2ConfigurationDTO? legacyV2Configuration = null;
                if (configDTO.Version == 1)
                {
                    if (TryDeserializeConfiguration<LegacyV1ConfigurationDTO>(configJson) is { } legacyV1ConfigurationDTO)
                    {
                        legacyV2Configuration = legacyV1ConfigurationDTO.MigrateFromLegacyV1(out HashSet<SavableConfigurationType> changedAreas);
                        areasToMigrate.UnionWith(changedAreas);
                        shouldMigrate = true;
                    }
                }

                if (legacyV2Configuration is null && configDTO.Version == 2)
                {
                    if (TryDeserializeConfiguration<LegacyV2ConfigurationDTO>(configJson) is { } legacyV2ConfigurationDTO)
                    {
                        legacyV2Configuration = legacyV2ConfigurationDTO;
                    }
                }

                // Any other version, or a legacy file that failed to deserialize, leaves configDTO
                // as read and shouldMigrate false.
                if (legacyV2Configuration is not null)
                {
                    configDTO = legacyV2Configuration.MigrateFromLegacyV2(out HashSet<SavableConfigurationType> changedAreas);
                    areasToMigrate.UnionWith(changedAreas);
                    shouldMigrate = true;
                }
            }
        }

        aggregateConfigurationDTO.Configuration = configDTO;
        aggregateConfigurationDTO.LocalConfiguration = localConfigDTO;

        _shouldMigrate = shouldMigrate;
        _areasToMigrate = areasToMigrate;
        _loadedAggregateConfigurationDTO = aggregateConfigurationDTO;
        return aggregateConfigurationDTO;
    }

    /// <summary>
    /// A missing file returns a new aggregate without setting Configuration. An existing but
    /// unparsable file yields a fresh ConfigurationDTO. LocalConfiguration is never read here.
    /// </summary>
    public AggregateConfigurationDTO Import(string filePath)
    {
        AggregateConfigurationDTO importedConfigurationDTO = new();

        if (File.Exists(filePath))
        {
            ConfigurationDTO importedConfig = TryDeserializeConfiguration<ConfigurationDTO>(File.ReadAllText(filePath)) ?? new ConfigurationDTO();
            importedConfigurationDTO.Configuration = importedConfig;
        }

        return importedConfigurationDTO;
    }

    /// <summary>
    /// Writes only model.Configuration, as indented JSON in the same shape Import reads back.
    /// Data.pfdata content is not included.
    /// </summary>
    public void Export(AggregateConfigurationDTO model, string filePath)
    {
        JsonSerializerOptions options = new()
        {
            WriteIndented = true
        };

        File.WriteAllText(filePath, JsonSerializer.Serialize(model.Configuration, options));
    }

    /// <summary>
    /// Returns null both when deserialization throws and when the JSON is the literal null. Callers
    /// either substitute a new DTO with ?? or skip the matching migration step.
    /// </summary>
    private T? TryDeserializeConfiguration<T>(string jsonString) where T : class
    {
        try
        {
            return JsonSerializer.Deserialize<T>(jsonString);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"An error occurred during the reading of {nameof(T)}, the model has been reset.");
            return null;
        }
    }

    /// <summary>
    /// A minimal key: value parser, not a full YAML reader. It splits on newlines, trims each line
    /// (which also drops a trailing carriage return), and splits at the first colon only. For
    /// example, "Product: a:b" gives key Product and value "a:b". Lines without a colon are
    /// skipped, and a repeated key keeps its last value.
    /// </summary>
    private static Dictionary<string, string> DeserializeVersion(string content)
    {
        string[] lines = content.Split('\n');
        Dictionary<string, string> dict = new();

        foreach (string line in lines)
        {
            string trimmed = line.Trim();
            if (!string.IsNullOrEmpty(trimmed))
            {
                string[] parts = trimmed.Split(new[] { ':' }, 2);
                if (parts.Length < 2) continue;
                string key = parts[0].Trim();
                string value = parts[1].Trim();
                dict[key] = value;
            }
        }

        return dict;
    }
}
