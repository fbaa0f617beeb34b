/*
 * Keeps the WPF application resources in line with the chosen look. It swaps the merged theme
 * dictionary for a named theme, and it writes brushes into the merged dynamic-theme dictionary
 * from hex colors supplied by an IToolsTheme. SyncDynamicTheme(IToolsTheme) stores that source,
 * subscribes to its change event and pushes the colors at once; each later event repeats the push.
 * The dynamic dictionary is looked up once and then cached, and all brush writes are queued onto
 * the application dispatcher.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Themes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace JalbeDex.Presentation.SystemSpecific
{
    public class ApplicationThemeManager : IApplicationThemeManager
    {
        /// <summary>
        /// The color source from the last public SyncDynamicTheme call; while it is null, the
        /// private sync does nothing.
        /// </summary>
        private IToolsTheme? _toolsTheme;
        
        private const string DynamicThemeResourceDictionaryName = "DynamicTheme.xaml";
        /// <summary>
        /// Stays null until a merged dictionary with the dynamic-theme file name is found, so the
        /// lookup is retried on each sync until one exists.
        /// </summary>
        private ResourceDictionary? _dynamicThemeResourceDictionary;
     
        public void SyncDynamicTheme(IToolsTheme toolsTheme)
        {
            _toolsTheme = toolsTheme;
            // Removing before adding leaves a single handler when the same theme object is passed
            // more than once.
            toolsTheme.ApplicationDynamicThemeChanged -= ToolsThemeOnApplicationDynamicThemeChanged;
            toolsTheme.ApplicationDynamicThemeChanged += ToolsThemeOnApplicationDynamicThemeChanged;
            
            SyncDynamicTheme();
        }
        
        private void ToolsThemeOnApplicationDynamicThemeChanged()
        {
            SyncDynamicTheme();
        }
        
        private ResourceDictionary? GetDynamicResourceDictionary()
        {
            // Matches by suffix and ignores case, so a source such as
            // "/Resources/dynamictheme.xaml" is found; only a non-null result is cached.
            return _dynamicThemeResourceDictionary ?? 
                   (_dynamicThemeResourceDictionary = Application.Current.Resources.MergedDictionaries.FirstOrDefault(d =>
                       d.Source is not null 
                       && d.Source.OriginalString.EndsWith(DynamicThemeResourceDictionaryName, StringComparison.OrdinalIgnoreCase)));
        }
        
        /// <summary>
        /// Only these 14 theme colors are written; any other entries in the source's HexDictionary
        /// are ignored.
        /// </summary>
        private readonly Dictionary<ThemeColorType, string> _dynamicThemeMap = new()
        {
            { ThemeColorType.AppOrderBookPnlProfit, "DynamicBrushOrderBookPnlProfit" },
            { ThemeColorType.AppOrderBookPnlLoss, "DynamicBrushOrderBookPnlLoss" },
            { ThemeColorType.AppOrderBookPnlText, "DynamicBrushOrderBookPnlText" },

            { ThemeColorType.AppOrderBookPnlPanelText, "DynamicBrushOrderBookPnlPanelText" },
            { ThemeColorType.AppOrderBookPnlPanelBackground, "DynamicBrushOrderBookPnlPanelBackground" },
            { ThemeColorType.AppOrderBookPnlPanelBorder, "DynamicBrushOrderBookPnlPanelBorder" },

            { ThemeColorType.AppOrderBookTradePanelBackground, "DynamicBrushOrderBookTradePanelBackground" },
            { ThemeColorType.AppOrderBookTradePanelBorder, "DynamicBrushOrderBookTradePanelBorder" },
            { ThemeColorType.AppOrderBookTradePanelText, "DynamicBrushOrderBookTradePanelText" },
            { ThemeColorType.AppOrderBookTradePanelHighlight, "DynamicBrushOrderBookTradePanelHighlight" },

            { ThemeColorType.AppLevelTriggeredBorderInstrument, "DynamicBrushLevelTriggeredBorderInstrument" },
            { ThemeColorType.AppLevelTriggeredBorderTab, "DynamicBrushLevelTriggeredBorderTab" },

            { ThemeColorType.AppOverlayClockTimeText, "DynamicBrushOverlayClockTimeText" },
            { ThemeColorType.AppOverlayClockPairText, "DynamicBrushOverlayClockPairText" }
        };

        
        private void SyncDynamicTheme()
        {
            if (_toolsTheme == null) return;
            
            var dictionary = GetDynamicResourceDictionary();
            if (dictionary == null) return;

            // The loop is queued rather than run inline, so resources are changed on the UI thread
            // and this method returns before the brushes are replaced.
            Application.Current.Dispatcher
                .InvokeAsync(() =>
                {
                    foreach (var kvp in _dynamicThemeMap)
                    {
                        var themeKey = kvp.Key;
                        var resourceKey = kvp.Value;

                        var hex = _toolsTheme?.HexDictionary[themeKey];
                        // An empty or blank hex value leaves the brush that is already in the
                        // dictionary.
                        if (string.IsNullOrWhiteSpace(hex))
                            continue;

                        // ColorConverter accepts forms such as "#FF0000", which gives opaque red,
                        // and "#80FF0000", which gives red at about half alpha; an unparsable
                        // string throws inside the dispatcher callback.
                        var color = (Color)ColorConverter.ConvertFromString(hex);

                        // Storing a new brush under the key lets DynamicResource references pick
                        // it up.
                        dictionary[resourceKey] = new SolidColorBrush(color);
                    }
                }
                );

        }
        
        public void ChangeTheme(ApplicationThemeType themeType)
        {
            var themeFileNames = new Dictionary<ApplicationThemeType, string>
            {
                [ApplicationThemeType.Dark] = "DarkTheme.xaml",
                [ApplicationThemeType.Light] = "LightTheme.xaml",
                [ApplicationThemeType.Navy] = "NavyTheme.xaml",
                [ApplicationThemeType.Creamy] = "CreamyTheme.xaml",
                [ApplicationThemeType.Grayscale] = "GrayscaleTheme.xaml",
                [ApplicationThemeType.HighContrast] = "HighContrastTheme.xaml",
                [ApplicationThemeType.NeonAbyss] = "NeonAbyssTheme.xaml",
                [ApplicationThemeType.Fjord] = "FjordTheme.xaml",
                [ApplicationThemeType.Limestone] = "LimestoneTheme.xaml",
            };
            
            // A theme value with no file here changes nothing.
            if (!themeFileNames.TryGetValue(themeType, out var themeFileName))
                return;

            var newThemeUri = new Uri($"/Resources/Themes/{themeFileName}", UriKind.RelativeOrAbsolute);
            

            // Every dictionary whose source ends with any known theme file name is collected
            // first. ToList is needed because the collection is modified below, and collecting
            // before the add keeps the new dictionary out of the removal list, even when it
            // reloads the same file.
            var oldThemeDictionaries = Application.Current.Resources.MergedDictionaries
                .Where(d => d.Source != null && themeFileNames.Values.Any(fileName =>
                    d.Source.OriginalString.EndsWith(fileName, StringComparison.OrdinalIgnoreCase)))
                .ToList();
            
            var themeDict = new ResourceDictionary { Source = newThemeUri };
            // Adding before removing means the theme keys never go unresolved between the two
            // steps.
            Application.Current.Resources.MergedDictionaries.Add(themeDict);
            
            foreach (var dict in oldThemeDictionaries)
                Application.Current.Resources.MergedDictionaries.Remove(dict);
            
            UpdateLighterIconForTheme(themeType);
        }
        
        private static void UpdateLighterIconForTheme(ApplicationThemeType themeType)
        {
            // Themes with light backgrounds get the "lighter_dark" icon and all others get
            // "Lighter_light".
            var useLightIcon = themeType is ApplicationThemeType.Light or ApplicationThemeType.Creamy or ApplicationThemeType.Limestone;
            var iconKey = useLightIcon ? "lighter_dark" : "Lighter_light";

            // The shared icon key is replaced only when the chosen key resolves to a DrawingImage;
            // otherwise the previous icon stays.
            if (Application.Current.Resources[iconKey] is DrawingImage lighterIcon)
                Application.Current.Resources["Lighter64x64Icon"] = lighterIcon;
        }
    }
}
