using System.Collections.Concurrent;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Primitives.Models.Chart;

/// <summary>
/// Represents trading fee information for a cryptocurrency trading pair.
/// </summary>
public class Fee
{
    /// <summary>
    /// Gets the taker fee percentage for executing market orders.
    /// </summary>
    public decimal TakerFee { get; private set; }

    /// <summary>
    /// Gets the maker fee percentage for executing limit orders.
    /// </summary>
    public decimal MakerFee { get; private set; }

    /// <summary>
    /// Gets or sets the fee asset.
    /// </summary>
    public string FeeAsset { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="Fee"/> class.
    /// </summary>
    /// <param name="feeAsset">The fee asset.</param>
    public Fee(string feeAsset)
    {
        // The fee asset can be changed later, unlike the two rates, which change only through
        // UpdateFees.
        FeeAsset = feeAsset;
    }

    /// <summary>
    /// Updates the trading fee information with new taker and maker fee values.
    /// </summary>
    /// <param name="takerFee">The new taker fee percentage for market orders.</param>
    /// <param name="makerFee">The new maker fee percentage for limit orders.</param>
    public void UpdateFees(decimal takerFee, decimal makerFee)
    {
        // Both rates are replaced together, so callers should pass both values each time.
        TakerFee = takerFee;
        MakerFee = makerFee;
    }
}
