/*
 * Runs the client update through the updater service, shows its progress messages in a bindable
 * property, and shuts the application down when the update finishes or signals an end.
 */
using System.ComponentModel;
using System.Windows;
using Updater.Services;

namespace Updater.ViewModels;

public class UpdaterWindowViewModel:INotifyPropertyChanged
{
    private readonly UpdaterService _updaterService;
    
    public event PropertyChangedEventHandler? PropertyChanged;

    private string _notificationMessage = string.Empty;
    
    public string NotificationMessage
    {
        get => _notificationMessage;
        set
        {
            if (value == _notificationMessage) return;
            _notificationMessage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NotificationMessage)));
        }
    }

    public UpdaterWindowViewModel(UpdaterService updaterService)
    {
        _updaterService = updaterService;
    }

    public async Task Initialize()
    {
        await _updaterService.UpdateClient(CallBack);
        
        Application.Current.Dispatcher.InvokeShutdown();
    }

    /// <summary>
    /// Messages are set through Dispatcher.Invoke so the bound property changes on the UI thread
    /// whichever thread calls back; a null message shuts the dispatcher down instead.
    /// </summary>
    public void CallBack(string? message)
    {
        if (message != null)
            Application.Current.Dispatcher.Invoke(() =>
            {
                NotificationMessage = message;
            });
        else
            Application.Current.Dispatcher.InvokeShutdown();
    }
}
