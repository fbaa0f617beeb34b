using JalbeDex.ApplicationCore.Localization.Notifications;

namespace JalbeDex.Presentation.ViewModels.Base;

/// <summary>
/// A general-purpose base <see cref="ViewModelBase"/> that uses dynamic weak localization wire-up
/// to gracefully manage localization updates without static memory leaks.
/// </summary>
public class DynamicLocalizedViewModelBase : ViewModelBase
{
    private readonly Action _localizationChangedHandler;

    /// <summary>
    /// The handler is kept so that Dispose can detach exactly the delegate that was attached.
    /// </summary>
    protected DynamicLocalizedViewModelBase()
    {
        _localizationChangedHandler = WeakLocalizationListener.AttachAndGetHandler(this);
    }

    public override void Dispose()
    {
        // Always gracefully detach to avoid memory leaks
        L.LocalizationChanged -= _localizationChangedHandler;
        // Detaching happens before base disposal, so no localization callback reaches an object
        // that is being torn down.
        base.Dispose();
    }
}
