/*
 * Holds the font choice for four screen areas and the list of fonts they can be picked from, which
 * starts with only the default entry. AddSystemFonts merges fonts from an ISystemFontsAdder into
 * that list. Load maps saved type and name pairs back onto list entries, and Save writes them out.
 * Each setter hands SetProperty a callback that raises that area's own event, while
 * InitConfigurationAreaChanged forwards PropertyChanged as a FontFamily ConfigurationAreaChanged
 * event.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Themes;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using System.ComponentModel;

namespace JalbeDex.ApplicationCore.Configurations.Font;

public class FontFamilyConfiguration : NotifyPropertyChangedBase, IFontFamilyConfigurationSavable
{
    public EnhancedObservableCollection<FontFamilyConfigurationModel> FontFamilyConfigurationModels { get; } = [];

    public FontFamilyConfiguration()
    {
        // Seeding the default entry gives ResolveFont and the four properties a default to point
        // at before system fonts are added.
        FontFamilyConfigurationModels.Add(FontFamilyConfigurationModelDefaults.Instance);
    }

    public async Task AddSystemFonts(ISystemFontsAdder fontsAdder)
    {
        await Task.Run(() =>
        {
            // Runs on a thread-pool thread. The adder's fonts are combined with the entries
            // already present, including the default, and the list is rebuilt sorted by
            // FontFamilyName. For example, adder [Verdana, Arial] plus [default] becomes all three
            // in name order.
            List<FontFamilyConfigurationModel> fonts = fontsAdder.GetFonts();

            fonts.AddRange(FontFamilyConfigurationModels);

            FontFamilyConfigurationModels.Clear();

            // AddRange is given the Reset action as the notification kind for the whole rebuild.
            FontFamilyConfigurationModels.AddRange([.. fonts.OrderBy(x => x.FontFamilyName)],
                System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
        });
    }

    private FontFamilyConfigurationModel _orderBookFontFamilyConfigurationModel = FontFamilyConfigurationModelDefaults.Instance;
    public FontFamilyConfigurationModel OrderBookFontFamilyConfigurationModel
    {
        get => _orderBookFontFamilyConfigurationModel;
        // SetProperty receives OnOrderBookFontFamilyChanged as its callback; the other three
        // properties follow the same pattern with their own callbacks and events.
        set => SetProperty(ref _orderBookFontFamilyConfigurationModel, value, OnOrderBookFontFamilyChanged);
    }

    public event Action? OrderBookFontFamilyChanged;

    private FontFamilyConfigurationModel _chartFontFamilyConfigurationModel = FontFamilyConfigurationModelDefaults.Instance;
    public FontFamilyConfigurationModel ChartFontFamilyConfigurationModel
    {
        get => _chartFontFamilyConfigurationModel;
        set => SetProperty(ref _chartFontFamilyConfigurationModel, value, OnChartFontFamilyChanged);
    }

    public event Action? ChartFontFamilyChanged;

    private FontFamilyConfigurationModel _screenerFontFamilyConfigurationModel = FontFamilyConfigurationModelDefaults.Instance;
    public FontFamilyConfigurationModel ScreenerFontFamilyConfigurationModel
    {
        get => _screenerFontFamilyConfigurationModel;
        set => SetProperty(ref _screenerFontFamilyConfigurationModel, value, OnScreenerFontFamilyChanged);
    }

    public event Action? ScreenerFontFamilyChanged;

    private FontFamilyConfigurationModel _watchlistFontFamilyConfigurationModel = FontFamilyConfigurationModelDefaults.Instance;
    public FontFamilyConfigurationModel WatchlistFontFamilyConfigurationModel
    {
        get => _watchlistFontFamilyConfigurationModel;
        set => SetProperty(ref _watchlistFontFamilyConfigurationModel, value, OnWatchlistFontFamilyChanged);
    }

    public event Action? WatchlistFontFamilyChanged;

    #region IFontFamilyConfigurationSavable
    private readonly SavableConfigurationType _configurationAreaType = SavableConfigurationType.FontFamily;

    public SavableConfigurationType ConfigurationAreaType => _configurationAreaType;

    public event EventHandler<SavableConfigurationType>? ConfigurationAreaChanged;

    /// <summary>
    /// Subscribing to this object's own PropertyChanged turns a font property change into a
    /// ConfigurationAreaChanged event. Removing first keeps one subscription on repeated calls.
    /// </summary>
    public void InitConfigurationAreaChanged()
    {
        PropertyChanged -= Model_PropertyChanged;
        PropertyChanged += Model_PropertyChanged;
    }

    private void Model_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // To show that this section have changes in settings
        ConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);
    }

    public void Load(FontFamilyConfigurationDTO? dto)
    {
        // With the handler detached, assignments made while loading do not reach
        // Model_PropertyChanged, so a load is not reported as a settings change. The setter
        // callbacks are still passed to SetProperty.
        PropertyChanged -= Model_PropertyChanged;

        if (dto != null)
        {
            FontFamilyConfigurationDTO fontFamilyConfigurationDTO = dto;

            OrderBookFontFamilyConfigurationModel = ResolveFont(fontFamilyConfigurationDTO.OrderBookFontFamily);
            ChartFontFamilyConfigurationModel = ResolveFont(fontFamilyConfigurationDTO.ChartFontFamily);
            ScreenerFontFamilyConfigurationModel = ResolveFont(fontFamilyConfigurationDTO.ScreenerFontFamily);
            // A null WatchlistFontFamily leaves the watchlist font at its current value.
            if (dto.WatchlistFontFamily != null)
            {
                WatchlistFontFamilyConfigurationModel = ResolveFont(fontFamilyConfigurationDTO.WatchlistFontFamily);
            }
        }

        PropertyChanged += Model_PropertyChanged;
    }

    /// <summary>
    /// A match needs both FontType and FontFamilyName to equal a list entry, so fonts must be added
    /// before Load. If Load runs first, the list holds only the default, and a saved non-default
    /// font resolves to the default instance, as does any other unmatched font.
    /// </summary>
    private FontFamilyConfigurationModel ResolveFont(FontFamilyDTO f)
    {
        if (f.FontType == FontType.Default)
        {
            return FontFamilyConfigurationModelDefaults.Instance;
        }

        FontFamilyConfigurationModel? found = FontFamilyConfigurationModels.FirstOrDefault(
            m => m.FontType == f.FontType && m.FontFamilyName == f.FontFamilyName);

        return found ?? FontFamilyConfigurationModelDefaults.Instance;
    }

    public FontFamilyConfigurationDTO Save()
    {
        // All four areas are written every time as the FontType and FontFamilyName pair that
        // ResolveFont matches on when loading.
        return new FontFamilyConfigurationDTO
        {
            OrderBookFontFamily = new FontFamilyDTO
            {
                FontType = OrderBookFontFamilyConfigurationModel.FontType,
                FontFamilyName = OrderBookFontFamilyConfigurationModel.FontFamilyName
            },
            ChartFontFamily = new FontFamilyDTO
            {
                FontType = ChartFontFamilyConfigurationModel.FontType,
                FontFamilyName = ChartFontFamilyConfigurationModel.FontFamilyName
            },
            ScreenerFontFamily = new FontFamilyDTO
            {
                FontType = ScreenerFontFamilyConfigurationModel.FontType,
                FontFamilyName = ScreenerFontFamilyConfigurationModel.FontFamilyName
            },
            WatchlistFontFamily = new FontFamilyDTO
            {
                FontType = WatchlistFontFamilyConfigurationModel.FontType,
                FontFamilyName = WatchlistFontFamilyConfigurationModel.FontFamilyName
            }
        };
    }

    public void Reset()
    {
        // As in Load, forwarding is off while the four properties return to the default, so a
        // reset raises no ConfigurationAreaChanged.
        PropertyChanged -= Model_PropertyChanged;

        OrderBookFontFamilyConfigurationModel = FontFamilyConfigurationModelDefaults.Instance;
        ChartFontFamilyConfigurationModel = FontFamilyConfigurationModelDefaults.Instance;
        ScreenerFontFamilyConfigurationModel = FontFamilyConfigurationModelDefaults.Instance;
        WatchlistFontFamilyConfigurationModel = FontFamilyConfigurationModelDefaults.Instance;

        PropertyChanged += Model_PropertyChanged;
    }
    #endregion
    /// <summary>
    /// These helpers are the callbacks handed to SetProperty. Each raises one area's event with no
    /// arguments, so listeners must read the property to get the new model.
    /// </summary>
    private void OnOrderBookFontFamilyChanged()
    {
        OrderBookFontFamilyChanged?.Invoke();
    }

    private void OnChartFontFamilyChanged()
    {
        ChartFontFamilyChanged?.Invoke();
    }

    private void OnScreenerFontFamilyChanged()
    {
        ScreenerFontFamilyChanged?.Invoke();
    }

    private void OnWatchlistFontFamilyChanged()
    {
        WatchlistFontFamilyChanged?.Invoke();
    }
}
