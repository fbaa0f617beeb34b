/*
 * Holds one running profit total that raises change notifications through the base SetProperty
 * helper.
 */
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Primitives.Models.Trading;

public class CumulativeAsset : NotifyPropertyChangedBase
{
    private decimal _totalProfit;
    public decimal TotalProfit { get => _totalProfit; set => SetProperty(ref _totalProfit, value); }
}
