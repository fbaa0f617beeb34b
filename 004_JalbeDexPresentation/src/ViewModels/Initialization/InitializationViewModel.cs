using JalbeDex.ApplicationCore.Primitives.Enums.Initialization;
using JalbeDex.DataAccessLayer.Managers;
using JalbeDex.Presentation.SystemSpecific;
using JalbeDex.Presentation.SystemSpecific.StateServices;
using JalbeDex.Presentation.ViewModels.Base;

namespace JalbeDex.Presentation.ViewModels.Initialization;

/// <summary>
/// Splash screen view model. It shows a random message for each initialization step and switches to
/// the main window once initialization finishes.
/// </summary>
public class InitializationViewModel : ViewModelBase
{
    /// <summary>
    /// The list is static and drained by RemoveAt, so messages are never repeated across the life
    /// of the process.
    /// </summary>
    private static readonly List<string> LoadingStrings =
    [
        "Connecting to exchanges...",
        "Syncing live order books...",
        "Initializing scalping engine...",
        "Gathering crypto insights...",
        "Tracking micro price movements...",
        "Detecting volatility spikes...",
        "Identifying liquidity pools...",
        "Sniping inefficient spreads...",
        "Monitoring aggressive market orders...",
        "Tracking whale movements...",
        "Front-running slow traders...",
        "Compiling trade strategies...",
        "Locking on high-frequency patterns...",
        "Front-loading scalping strategies...",
        "Analyzing volume clusters...",
        "Decrypting market data...",
        "Optimizing trade execution...",
        "Mapping support and resistance zones...",
        "Targeting weak hands..."
    ];

    public string LoadingText
    {
        get => GetProperty(ref _loadingText);
        set => SetProperty(ref _loadingText, value);
    }

    private readonly InitializationManager _initializationManager;
    private readonly WindowManager _windowManager;
    
    private string _loadingText = string.Empty;

    public InitializationViewModel(
		InitializationManager initializationManager,
		WindowManager windowManager)
    {
        _initializationManager = initializationManager;
        _windowManager = windowManager;

        _initializationManager.InitializationProgressed += InitializationProgressed;

        // Started without awaiting so the constructor returns straight away and the splash window
        // can render.
        _ = LaunchPreloaderAndSwitchToMainWindow();
    }

    private async Task LaunchPreloaderAndSwitchToMainWindow()
    {
        await _initializationManager.InitializeAsync();

        _windowManager.SwitchToMainWindow();
    }

    private void InitializationProgressed(InitializationStep initializationStep)
    {
        if (initializationStep == InitializationStep.Completed)
        {
            LoadingText = "Forge the profit!";
            
            return;
        }

        // Next's upper bound is exclusive, so the index always falls within the list. An empty
        // list would make Next(0, 0) return 0, and the indexer would then throw.
        var index = Random.Shared.Next(0, LoadingStrings.Count);
        var loadingText = LoadingStrings[index];

        LoadingStrings.RemoveAt(index);
        LoadingText = loadingText;
    }

    public override void Dispose()
    {
        _initializationManager.InitializationProgressed -= InitializationProgressed;
        
        base.Dispose();
    }
}
