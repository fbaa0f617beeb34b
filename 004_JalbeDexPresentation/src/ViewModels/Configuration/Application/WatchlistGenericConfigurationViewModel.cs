/*
 * Exposes the watchlist settings and the shared font family configuration for editing, both read
 * live from the app configuration rather than copied. It also offers a single command that hands
 * resetting the watchlists to the watchlist manager. The font size choices come from the font
 * defaults.
 */
using CommunityToolkit.Mvvm.Input;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Font;
using JalbeDex.ApplicationCore.Configurations.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;
using JalbeDex.Presentation.ViewModels.Configuration.Base;

namespace JalbeDex.Presentation.ViewModels.Configuration.Application;

public class WatchlistGenericConfigurationViewModel : BaseConfigurationAreaViewModel
{
    private readonly WatchlistManager _watchlistManager;
    
    public WatchlistGenericConfigurationViewModel(AppConfiguration appConfiguration, IHandlingNotificationManager notificationManager, WatchlistManager watchlistManager) : base(appConfiguration, notificationManager)
    {
        _watchlistManager = watchlistManager;
        // The command runs with no parameter and no can-execute check, so it is always enabled.
        ResetWatchlistPresetsCommand = new RelayCommand(ResetWatchlists);
    }

    private void ResetWatchlists() => _watchlistManager.ResetWatchlists();

    public WatchlistGenericConfiguration GenericConfiguration => AppConfiguration.WatchlistGenericConfiguration;

    public FontFamilyConfiguration FontFamilyConfiguration => AppConfiguration.FontFamilyConfiguration;
    
    public RelayCommand ResetWatchlistPresetsCommand { get; }
    
    /// <summary>
    /// Filled once at construction from the defaults class and exposed as the list of sizes to
    /// choose from.
    /// </summary>
    public int[] FontSizes { get; } = FontFamilyConfigurationModelDefaults.FontSizes;
}
