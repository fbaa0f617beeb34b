/*
 * Normalizes volume threshold values that users enter, one normalizer per unit. The dollar and lot
 * normalizers look up the field's descriptor to choose a lower bound of 0 or 1. None of them sets
 * an upper bound.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Volume;

namespace JalbeDex.ApplicationCore.Utilities
{
    public static class OrderBookVolumeThresholdValidation
    {
        /// <summary>
        /// The result depends only on value. The rule itself comes from
        /// OrderBookPresetsUtilities.ValidateUnlimitedPercent.
        /// </summary>
        public static decimal NormalizePercentValue(OrderBookVolumeThresholdField field, decimal value)
        {
            return OrderBookPresetsUtilities.ValidateUnlimitedPercent(value);
        }

        /// <summary>
        /// Raises too-small values to 0 when the descriptor allows zero, and to 1 otherwise. For
        /// example, 0.5 stays 0.5 when zero is allowed but becomes 1 otherwise, and -5 becomes 0 or
        /// 1.
        /// </summary>
        public static decimal NormalizeDollarValue(OrderBookVolumeThresholdField field, decimal value)
        {
            var descriptor = OrderBookVolumeThresholdDescriptors.Get(field);
            if (descriptor.AllowZero)
            {
                return value < decimal.Zero ? decimal.Zero : value;
            }

            return value < decimal.One ? decimal.One : value;
        }

        /// <summary>
        /// Truncates toward zero before clamping. For example, 2.9 becomes 2, and 0.9 becomes 0,
        /// which is then raised to 1 when zero is not allowed.
        /// </summary>
        public static decimal NormalizeLotValue(OrderBookVolumeThresholdField field, decimal value)
        {
            var normalized = decimal.Truncate(value);
            var descriptor = OrderBookVolumeThresholdDescriptors.Get(field);
            if (descriptor.AllowZero)
            {
                return normalized < decimal.Zero ? decimal.Zero : normalized;
            }

            return normalized < decimal.One ? decimal.One : normalized;
        }
    }
}
