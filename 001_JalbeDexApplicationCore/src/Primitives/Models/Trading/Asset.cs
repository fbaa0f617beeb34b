/*
 * Holds one asset's balances and profit figures for an exchange account, and raises
 * property-change notifications so bound views refresh. Each notifying setter returns early when
 * the value is unchanged, so listeners fire only on real changes. UnavailableBalance is computed
 * rather than stored, so both balance setters announce it as well.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Primitives.Models.Trading;

public class Asset : NotifyPropertyChangedBase
{
    private CommonAccountType _accountType;
    private string _assetName;
    private decimal _availableBalance;
    private decimal _walletBalance;
    private decimal _unrealizedPnl;
    private decimal _totalFee;
    private decimal _totalProfit;
    private decimal _realizedPnl;

    /// <summary>
    /// Required when the object is initialized, and it raises no change notification.
    /// </summary>
    public required CommonExchangeType ExchangeType { get; set; }

    public CommonAccountType AccountType
    {
        get => _accountType;
        set
        {
            if (_accountType == value)
            {
                return;
            }

            _accountType = value;
            OnPropertyChanged();
        }
    }

    public string AssetName
    {
        get => _assetName;
        set
        {
            if (_assetName == value)
            {
                return;
            }

            _assetName = value;
            OnPropertyChanged();
        }
    }

    public decimal AvailableBalance
    {
        get => _availableBalance;
        set
        {
            if (_availableBalance == value)
            {
                return;
            }

            _availableBalance = value;
            OnPropertyChanged();
            // UnavailableBalance depends on this value, so it must be announced again here or
            // bindings would show a stale figure.
            OnPropertyChanged(nameof(UnavailableBalance));
        }
    }

    public decimal WalletBalance
    {
        get => _walletBalance;
        set
        {
            if (_walletBalance == value)
            {
                return;
            }

            _walletBalance = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(UnavailableBalance));
        }
    }

    public decimal UnrealizedPnl
    {
        get => _unrealizedPnl;
        set
        {
            if (_unrealizedPnl == value)
            {
                return;
            }

            _unrealizedPnl = value;
            OnPropertyChanged();
        }
    }

    public decimal TotalFee
    {
        get => _totalFee;
        set
        {
            if (_totalFee == value)
            {
                return;
            }

            _totalFee = value;
            OnPropertyChanged();
        }
    }

    public decimal TotalProfit
    {
        get => _totalProfit;
        set
        {
            if (_totalProfit == value)
            {
                return;
            }

            _totalProfit = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Unlike the other figures, this setter raises no notification, so listeners are not told when
    /// it changes.
    /// </summary>
    public decimal RealizedPnl { get => _realizedPnl; set => _realizedPnl = value; }
    /// <summary>
    /// Clamped at zero: a wallet balance of 100 with 30 available gives 70, while 120 available
    /// gives 0 rather than -20.
    /// </summary>
    public decimal UnavailableBalance => Math.Max(WalletBalance - AvailableBalance, 0);
}
