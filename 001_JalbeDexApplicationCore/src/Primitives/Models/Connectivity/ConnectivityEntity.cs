/*
 * Tracks reachability and delay as change-notifying properties, with DelayText derived from Delay.
 * Instance is one shared object, built by CreateDefault on its first read.
 */
namespace JalbeDex.ApplicationCore.Primitives.Models.Connectivity;

using System.Globalization;
using Utilities;

public class ConnectivityEntity : NotifyPropertyChangedBase
{
    private bool _isReachable;
    private long _delay;

    public bool IsReachable
    {
        get => _isReachable;
        set
        {
            if (_isReachable == value)
                return;

            _isReachable = value;
            OnPropertyChanged(nameof(IsReachable));
        }
    }

    public long Delay
    {
        get => _delay;
        // The callback also raises DelayText, because that value is computed from Delay.
        set => SetProperty(
            ref _delay,
            value,
            () => OnPropertyChanged(nameof(DelayText)),
            nameof(Delay)
        );
    }

    /// <summary>
    /// A Delay of 42 gives 42ms.
    /// </summary>
    public string DelayText => Delay.ToString(CultureInfo.InvariantCulture) + "ms";

    /// <summary>
    /// Returns a new object on each call, separate from Instance.
    /// </summary>
    public static ConnectivityEntity CreateDefault() => new()
    {
        IsReachable = false,
        Delay = 0
    };

    private static ConnectivityEntity? _instance;

    public static ConnectivityEntity Instance =>
        _instance ??= CreateDefault();
}
