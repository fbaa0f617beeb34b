/*
 * Holds the theme state: a list of tools colour presets (nine predefined ones built in the
 * constructor plus user-made custom ones), one application theme model per ApplicationThemeType
 * value, and a ToolsTheme that points at the active preset. Several edit methods raise
 * ConfigurationAreaChanged directly. ToolsTheme events are forwarded to it only once
 * InitConfigurationAreaChanged has attached the handlers. Save packs the active preset, the
 * application theme type and the custom or edited presets into a ThemeConfigurationDTO. Load reads
 * one back and Reset returns to the predefined state; both detach the forwarded events while they
 * work and reattach them at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Themes;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Themes;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Configurations.Themes;

public class ThemesConfiguration : IThemeConfigurationSavable
{
    /// <summary>
    /// Created once in the constructor and never replaced. Its events are the ones subscribed and
    /// unsubscribed below, so a replacement would leave handlers on the old instance.
    /// </summary>
    private readonly ToolsTheme _toolsTheme;
    
    public ToolsTheme ToolsTheme => _toolsTheme;

    /// <summary>
    /// Only changed through the private ChangeApplicationTheme overload, so each change also
    /// reaches the theme manager and raises ConfigurationAreaChanged.
    /// </summary>
    private ApplicationThemeConfigurationModel _applicationThemeConfigurationModel;
    
    public ApplicationThemeConfigurationModel ApplicationThemeConfigurationModel
    { 
        get => _applicationThemeConfigurationModel;
        private set => _applicationThemeConfigurationModel = value;
    }

    /// <summary>
    /// Starts with the nine predefined presets in constructor order, so index 0 is the dark one.
    /// Custom presets are appended after them.
    /// </summary>
    public readonly EnhancedObservableCollection<ToolsThemeConfigurationModel> ToolsThemeModels  = new();
    
    /// <summary>
    /// Filled with one model per ApplicationThemeType value, in the order Enum.GetValues returns
    /// them.
    /// </summary>
    public readonly EnhancedObservableCollection<ApplicationThemeConfigurationModel> ApplicationThemeModels = new();

    private readonly IApplicationThemeManager _applicationThemeManager;
    
    public ThemesConfiguration(IApplicationThemeManager applicationThemeManager)
    {
        _applicationThemeManager = applicationThemeManager;
        var darkModel = new ToolsThemeConfigurationModel
        {
            Name = d.bs.겝겥(),
            Type = ThemeType.Dark
        };
        ToolsThemeModels.Add(darkModel);

        var lightModel = new ToolsThemeConfigurationModel
        {
            Name = d.bs.겝걂(),
            Type = ThemeType.Light
        };
        ToolsThemeModels.Add(lightModel);
        
        var navyModel  = new ToolsThemeConfigurationModel
        {
            Name = d.bs.겝걙(),
            Type = ThemeType.Navy
        };
        ToolsThemeModels.Add(navyModel);
        
        var creamyModel = new ToolsThemeConfigurationModel
        {
            Name = d.bs.겝겤(),
            Type = ThemeType.Creamy
        };
        ToolsThemeModels.Add(creamyModel);
        
        var grayscaleModel = new ToolsThemeConfigurationModel
        {
            Name = d.bs.겝걁(),
            Type = ThemeType.Grayscale
        };
        ToolsThemeModels.Add(grayscaleModel);
        
        var highContrastModel = new ToolsThemeConfigurationModel
        {
            Name = d.bs.겝겲(),
            Type = ThemeType.HighContrast
        };
        ToolsThemeModels.Add(highContrastModel);

        var neonAbyssModel = new ToolsThemeConfigurationModel
        {
            Name = d.bs.겝겄(),
            Type = ThemeType.NeonAbyss
        };
        ToolsThemeModels.Add(neonAbyssModel);

        var fjordModel = new ToolsThemeConfigurationModel
        {
            Name = d.bs.겝겋(),
            Type = ThemeType.Fjord
        };
        ToolsThemeModels.Add(fjordModel);

        var limestoneModel = new ToolsThemeConfigurationModel
        {
            Name = d.bs.겝것(),
            Type = ThemeType.Limestone
        };
        ToolsThemeModels.Add(limestoneModel);

        // Runs ApplyTheme on every predefined preset before any is made active or cloned.
        // RestoreTheme reuses the same call to return an edited predefined preset to this state.
        foreach (var toolsThemeConfigurationModel in ToolsThemeModels)
        {
            toolsThemeConfigurationModel.ApplyTheme();
        }
        
        foreach (ApplicationThemeType applicationThemeType in System.Enum.GetValues(typeof(ApplicationThemeType)))
        {
            var applicationThemeModel =
                new ApplicationThemeConfigurationModel(applicationThemeType);
            ApplicationThemeModels.Add(applicationThemeModel);
        }
        
        // The dark preset is the first active tools theme, whatever application theme is picked
        // below.
        _toolsTheme = new ToolsTheme(darkModel);
        if (ApplicationThemeModels.Any())
        {
            // This private overload also calls the manager and raises ConfigurationAreaChanged. At
            // construction time nothing outside has had a chance to subscribe yet.
            ChangeApplicationTheme(ApplicationThemeModels[0]);
        }
        // Fallback for an ApplicationThemeType enum with no values, where the loop above adds
        // nothing and the model would otherwise stay null.
        ApplicationThemeConfigurationModel ??= new ApplicationThemeConfigurationModel(ApplicationThemeType.Dark);
        
        // Brings the manager in line with the dark preset that ToolsTheme now holds.
        _applicationThemeManager.SyncDynamicTheme(ToolsTheme);
    }

    public void ChangeTheme(ToolsThemeConfigurationModel model)
    {
        // Only swaps the active preset. Any change notification comes from ToolsTheme's own
        // events, if the handlers are attached.
        ToolsTheme.ToolsThemeConfigurationModel = model;
    }
    
    /// <summary>
    /// Suggests a matching tools preset but never applies it; the caller decides whether to pass
    /// themeToSwap to ChangeTheme.
    /// </summary>
    public void ChangeApplicationTheme(ApplicationThemeConfigurationModel model, out ToolsThemeConfigurationModel? themeToSwap)
    {
        themeToSwap = null;
        // A suggestion is made only when the active preset is unedited and not Custom, so user
        // colour work is never replaced. For example, an unedited Dark preset with model.Type Navy
        // gives the predefined Navy preset. An edited preset, a Custom one, or an unmatched type
        // gives null.
        if (ToolsTheme.ToolsThemeConfigurationModel is {IsEdited: false} toolsThemeConfigurationModel)
        {
            themeToSwap = model.Type switch
            {
                ApplicationThemeType.Light when toolsThemeConfigurationModel.Type != ThemeType.Custom => ToolsThemeModels.FirstOrDefault(t => t.Type == ThemeType.Light),
                ApplicationThemeType.Dark when toolsThemeConfigurationModel.Type != ThemeType.Custom => ToolsThemeModels.FirstOrDefault(t => t.Type == ThemeType.Dark),
                ApplicationThemeType.Navy when toolsThemeConfigurationModel.Type != ThemeType.Custom => ToolsThemeModels.FirstOrDefault(t => t.Type == ThemeType.Navy),
                ApplicationThemeType.Creamy when toolsThemeConfigurationModel.Type != ThemeType.Custom => ToolsThemeModels.FirstOrDefault(t => t.Type == ThemeType.Creamy),
                ApplicationThemeType.Grayscale when toolsThemeConfigurationModel.Type != ThemeType.Custom => ToolsThemeModels.FirstOrDefault(t => t.Type == ThemeType.Grayscale),
                ApplicationThemeType.HighContrast when toolsThemeConfigurationModel.Type != ThemeType.Custom => ToolsThemeModels.FirstOrDefault(t => t.Type == ThemeType.HighContrast),
                ApplicationThemeType.NeonAbyss when toolsThemeConfigurationModel.Type != ThemeType.Custom => ToolsThemeModels.FirstOrDefault(t => t.Type == ThemeType.NeonAbyss),
                ApplicationThemeType.Fjord when toolsThemeConfigurationModel.Type != ThemeType.Custom => ToolsThemeModels.FirstOrDefault(t => t.Type == ThemeType.Fjord),
                ApplicationThemeType.Limestone when toolsThemeConfigurationModel.Type != ThemeType.Custom => ToolsThemeModels.FirstOrDefault(t => t.Type == ThemeType.Limestone),
                _ => null
            };
        }
        
        // The application theme is changed whether or not a tools preset was suggested.
        ChangeApplicationTheme(model);
    }
    
    private void ChangeApplicationTheme(ApplicationThemeConfigurationModel model)
    {
        ApplicationThemeConfigurationModel = model;
        _applicationThemeManager.ChangeTheme(model.Type);
        OnSaveableConfigurationModelEdited();
    }
    
    public ToolsThemeConfigurationModel CreateCustomTheme()
    {
        // The new preset's name comes from a call whose result is not shown, so every custom
        // preset made here starts with the same name.
        var customToolsThemeModel = new ToolsThemeConfigurationModel
        {
            Name = d.bs.걯검(),
            Type = ThemeType.Custom
        };
        // Copies the active preset's colours into both dictionaries, so the new preset's backup
        // equals its starting colours and RestoreTheme returns it to this copy.
        CloneTheme(ToolsTheme.ToolsThemeConfigurationModel, customToolsThemeModel);
        ToolsThemeModels.Add(customToolsThemeModel);
        OnSaveableConfigurationModelEdited();
        return customToolsThemeModel;
    }
    
    /// <summary>
    /// Returns false and changes nothing for a predefined preset or one not in the list. It does
    /// not change ToolsTheme, so a deleted preset can still be the active one.
    /// </summary>
    public bool DeleteCustomTheme(ToolsThemeConfigurationModel targetToolsTheme)
    {
        if (targetToolsTheme.Type != ThemeType.Custom)
        {
            return false;
        }
        if (!ToolsThemeModels.Contains(targetToolsTheme))
        {
            return false;
        }
        ToolsThemeModels.Remove(targetToolsTheme);
        OnSaveableConfigurationModelEdited();
        return true;
    }
    
    public void RestoreTheme(ToolsThemeConfigurationModel targetToolsTheme)
    {
        // Predefined presets are rebuilt with ApplyTheme. Custom ones copy their backup colours
        // back key by key, so keys missing from the backup keep their edited values.
        if (targetToolsTheme.Type != ThemeType.Custom)
        {
            targetToolsTheme.ApplyTheme();
        }
        else
        {
            foreach (var hexEntry in targetToolsTheme.BackupHexDictionary)
            {
                targetToolsTheme.HexDictionary[hexEntry.Key] = hexEntry.Value;
            }
        }
        targetToolsTheme.IsEdited = false;
        // Restoring also makes the preset active.
        ToolsTheme.ToolsThemeConfigurationModel = targetToolsTheme;
    }
    
    /// <summary>
    /// Clears only the target's HexDictionary. Each source entry is added to both dictionaries with
    /// Add.
    /// </summary>
    private static void CloneTheme(ToolsThemeConfigurationModel source, ToolsThemeConfigurationModel target)
    {
        target.HexDictionary.Clear();
        foreach (var hexEntry in source.HexDictionary)
        {
            target.HexDictionary.Add(hexEntry.Key, hexEntry.Value);
            target.BackupHexDictionary.Add(hexEntry.Key, hexEntry.Value);
        }
    }
    #region Implementations from IConfigurationSavable

    public SavableConfigurationType ConfigurationAreaType { get;  } = SavableConfigurationType.Themes;
    public event EventHandler<SavableConfigurationType>? ConfigurationAreaChanged;
    
    public void InitConfigurationAreaChanged()
    {
        // Unsubscribing first means repeated calls leave exactly one handler per event. Removing a
        // handler that is not attached does nothing.
        DisposeConfigurationAreaChanged();
        SubscribeConfigurationAreaChanged();
    }
    private void SubscribeConfigurationAreaChanged()
    {
        _toolsTheme.ThemeChanged += OnSaveableConfigurationModelEdited;
        _toolsTheme.OrderBookThemeChanged += OnSaveableConfigurationModelEdited;
        _toolsTheme.ChartThemeChanged += OnSaveableConfigurationModelEdited;
        _toolsTheme.ScreenerThemeChanged += OnSaveableConfigurationModelEdited;
        _toolsTheme.SpreadsheetThemeChanged += OnSaveableConfigurationModelEdited;
        _toolsTheme.ApplicationDynamicThemeChanged += OnSaveableConfigurationModelEdited;
    }
    private void DisposeConfigurationAreaChanged()
    {
        _toolsTheme.ThemeChanged -= OnSaveableConfigurationModelEdited;
        _toolsTheme.OrderBookThemeChanged -= OnSaveableConfigurationModelEdited;
        _toolsTheme.ChartThemeChanged -= OnSaveableConfigurationModelEdited;
        _toolsTheme.ScreenerThemeChanged -= OnSaveableConfigurationModelEdited;
        _toolsTheme.SpreadsheetThemeChanged -= OnSaveableConfigurationModelEdited;
        _toolsTheme.ApplicationDynamicThemeChanged -= OnSaveableConfigurationModelEdited;
    }
    private void OnSaveableConfigurationModelEdited()
    {
        ConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);
    }
    public void Load(ThemeConfigurationDTO dto)
    {
        // Detached so that ToolsTheme events fired while presets are rebuilt are not forwarded as
        // user edits. The private ChangeApplicationTheme below still raises the event directly.
        DisposeConfigurationAreaChanged();
        // Step 1: Restore saved presets (Custom and modified Default themes)
        foreach (InstrumentThemePresetDTO savedPreset in dto.SavedThemePresets)
        {
            // Look for an existing theme of this type in the initialized models
            if (savedPreset.ThemeType != ThemeType.Custom)
            {
                // This is a modification of a predefined theme. Find the existing model and apply the backup.
                ToolsThemeConfigurationModel? existingDefault = ToolsThemeModels.FirstOrDefault(t => t.Type == savedPreset.ThemeType);
                // A saved preset whose type matches no predefined model is skipped.
                if (existingDefault != null)
                {
                    existingDefault.IsEdited = true; // Explicitly mark as edited because it was loaded from storage
                    // Only colours listed in the DTO overwrite the default ones; the rest keep
                    // their predefined values. The backup is then reset to the merged result.
                    CloneTheme(savedPreset, existingDefault);
                }
            }
            else
            {
                // This is a brand new custom theme. Create it and add it to the observable collection.
                if (savedPreset.ThemeGUID != null)
                {
                    var newCustomTheme = new ToolsThemeConfigurationModel(savedPreset.ThemeGUID.Value)
                    {
                        Name = savedPreset.ThemeName,
                        Type = savedPreset.ThemeType
                    };
                    CloneTheme(savedPreset, newCustomTheme);
                    ToolsThemeModels.Add(newCustomTheme);
                }
            }
        }

        // Step 2: Resolve and apply the current active preset
        
        ToolsThemeConfigurationModel? currentThemeModel = null;

        // Predefined presets are always found by type, since AsDTO writes no GUID for them. A
        // Custom current preset needs its GUID. With no GUID it resolves to null and the active
        // preset stays as it was.
        if (dto.CurrentThemePreset.ThemeGUID != null)
        {
            currentThemeModel = dto.CurrentThemePreset.ThemeType != ThemeType.Custom
                ? ToolsThemeModels.FirstOrDefault(t => t.Type == dto.CurrentThemePreset.ThemeType)
                : ToolsThemeModels.FirstOrDefault(t => t.Guid == dto.CurrentThemePreset.ThemeGUID);
        }
        else
        {
            currentThemeModel = dto.CurrentThemePreset.ThemeType != ThemeType.Custom
                ? ToolsThemeModels.FirstOrDefault(t => t.Type == dto.CurrentThemePreset.ThemeType)
                : null;
        }

        if (currentThemeModel != null)
        {
            ChangeTheme(currentThemeModel);
        }

        // Skips the manager call and change event when the loaded type already matches, and also
        // when no model of that type exists.
        if (ApplicationThemeConfigurationModel.Type != dto.ApplicationThemeType)
        {
            ApplicationThemeConfigurationModel? existingDefault =
                ApplicationThemeModels.FirstOrDefault(t => t.Type == dto.ApplicationThemeType);
            if (existingDefault != null)
            {
                ChangeApplicationTheme(existingDefault);
            }
        }
        // Reattaches the forwarded ToolsTheme events now that the loaded state is in place.
        InitConfigurationAreaChanged();
    }

    public ThemeConfigurationDTO Save()
    {
        var dto = new ThemeConfigurationDTO
        {
            CurrentThemePreset = AsDTO(ToolsTheme.ToolsThemeConfigurationModel),
            ApplicationThemeType = ApplicationThemeConfigurationModel.Type,
            SavedThemePresets = new List<InstrumentThemePresetDTO>()
        };

        // Iterate over all models in memory
        foreach (var model in ToolsThemeModels)
        {
            // Storing only Custom themes or Preset themes that were modified by the user
            if (model.Type == ThemeType.Custom || model.IsEdited) 
            {
                dto.SavedThemePresets.Add(AsDTO(model));
            }
        }

        return dto;
    }

    public void Reset()
    {
        DisposeConfigurationAreaChanged();
        // 1. Destroy all custom themes and restore default ones
        var customThemes = ToolsThemeModels.Where(t => t.Type == ThemeType.Custom).ToList();
        foreach (var custom in customThemes)
        {
            DeleteCustomTheme(custom);
        }

        // After the deletions only predefined presets remain. Because each RestoreTheme call also
        // makes its preset active, walking in reverse leaves index 0, the dark preset, active,
        // matching the constructor.
        foreach (var toolsThemeConfigurationModel in ToolsThemeModels.Reverse())
        {
            RestoreTheme(toolsThemeConfigurationModel);
        }
        
        if (ApplicationThemeModels.Any())
        {
            // Resets the application theme to the first model, as the constructor does. This
            // raises ConfigurationAreaChanged directly even though the forwarded handlers are
            // still detached.
            ChangeApplicationTheme(ApplicationThemeModels[0]);
        }
        InitConfigurationAreaChanged();
    }
    
    private static void CloneTheme(InstrumentThemePresetDTO source, ToolsThemeConfigurationModel target)
    {
        // A preset with null ThemeColors keeps its current colours and only has its backup
        // refreshed.
        if (source.ThemeColors != null)
        {
            foreach (ColorsDTO colorsDto in source.ThemeColors)
            {
                target.HexDictionary[colorsDto.ColorType] = colorsDto.ColorHex;
            }
        }
        
        foreach (var hexEntry in target.HexDictionary)
        {
            // Copies every entry of the merged HexDictionary, not just the loaded ones, so
            // RestoreTheme for a Custom preset returns to exactly the loaded state.
            target.BackupHexDictionary[hexEntry.Key] = hexEntry.Value;
        }
    }

    private static InstrumentThemePresetDTO AsDTO(ToolsThemeConfigurationModel model)
    {
        var dto = new InstrumentThemePresetDTO
        {
            ThemeType = model.Type,
            // Only save the GUID if it is a Custom theme. Default themes will regenerate their own GUID on load.
            ThemeGUID = model.Type == ThemeType.Custom ? model.Guid : null,
            ThemeName = model.Name,
            ThemeColors = new List<ColorsDTO>()
        };

        // Each colour entry becomes one ColorsDTO, so Load's CloneTheme can write them back by
        // ColorType.
        foreach (var hexEntry in model.HexDictionary)
        {
            dto.ThemeColors.Add(new ColorsDTO
            {
                ColorType = hexEntry.Key,
                ColorHex = hexEntry.Value
            });
        }
        return dto;
    }
    #endregion
}
