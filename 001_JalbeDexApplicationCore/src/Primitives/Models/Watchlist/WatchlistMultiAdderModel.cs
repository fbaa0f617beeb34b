/*
 * Tracks, for one exchange, whether its spot and futures markets are selected. A change to either
 * flag raises the single MarketTypeChanged event through SetProperty's callback. Subscribers learn
 * only that something changed and must read both flags themselves.
 */
using System.Runtime.CompilerServices;
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.ApplicationCore.Primitives.Models.Watchlist;

public class WatchlistMultiAdderModel(CommonExchangeType exchangeTypeType) : DynamicLocalizedNotifyPropertyChangedBase
{
    private bool _isSpotAdded;
    private bool _isFuturesAdded;
    private Action? _marketTypeChanged;
    private readonly CommonExchangeType _exchangeType = exchangeTypeType;

    public bool IsSpotAdded
    {
        get => _isSpotAdded;
        set => SetProperty(ref _isSpotAdded, value, OnSpotAddedChanged);
    }

    public bool IsFuturesAdded
    {
        get => _isFuturesAdded;
        set => SetProperty(ref _isFuturesAdded, value, OnFuturesAddedChanged);
    }

    public event Action? MarketTypeChanged
    {
        add => _marketTypeChanged += value;
        remove => _marketTypeChanged -= value;
    }

    /// <summary>
    /// Set from the constructor argument, though an object initializer can still replace it.
    /// </summary>
    public CommonExchangeType ExchangeType { get => _exchangeType; init => _exchangeType = value; }
    /// <summary>
    /// Uses the enum member name, or its number if the value matches no defined member.
    /// </summary>
    public string Name => ExchangeType.ToString();
    private void OnSpotAddedChanged()
    {
        _marketTypeChanged?.Invoke();
    }

    private void OnFuturesAddedChanged()
    {
        _marketTypeChanged?.Invoke();
    }
}
