using System;
using System.Collections.Generic;
using Binance.Net.Enums;
using Bitget.Net.Enums;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;

namespace JalbeDex.ApplicationCore.Utilities;

/// <summary>
/// Order-size, price and profit rules the trade services share.
/// </summary>
public static partial class ExchangeUtils
{
    private static readonly HashSet<string> StableCoins = new(StringComparer.OrdinalIgnoreCase)
    {
        "USDT", "USDC", "USD", "BUSD", "FDUSD", "TUSD", "DAI", "USDE"
    };

    /// <summary>
    /// A stable coin counts one unit as one dollar.
    /// </summary>
    public static bool IsStableCoin(this string asset) => asset is not null && StableCoins.Contains(asset);

    /// <summary>
    /// Exchange quantities of contracts are turned into base units with the pair's contract size; a
    /// pair without one counts each unit as one.
    /// </summary>
    public static decimal GetQuantityWithMultiplier(this decimal quantity, CurrencyPair currencyPair) =>
        currencyPair.ContractMultiplier > 0 ? quantity * currencyPair.ContractMultiplier : quantity;

    /// <summary>
    /// Order size in base units (lots). A USDT amount is divided by the price: the market price for
    /// a market order, else the order price (either one stands in when the other is not positive).
    /// The result is floored to the pair's lot step, or to its lot precision when it has no step.
    /// </summary>
    public static decimal GetLotOrderQuantity(CurrencyPair currencyPair, TradingOperationType operationType,
        TradingUnitType unitType, decimal quantity, decimal orderPrice, decimal marketPrice, bool forceMarketOrder = false)
    {
        var lots = quantity;
        if (unitType == TradingUnitType.Usdt)
        {
            var price = GetReferencePrice(orderPrice, marketPrice, forceMarketOrder);
            lots = price > 0 ? quantity / price : 0;
        }

        return FloorToLot(currencyPair, lots);
    }

    /// <summary>
    /// Order size in USDT (quote amount). A lot quantity is multiplied by the price chosen as in
    /// <see cref="GetLotOrderQuantity"/>; the result is floored to the pair's quote precision, or to
    /// its price precision when it has none.
    /// </summary>
    public static decimal GetUsdtOrderQuantity(CurrencyPair currencyPair, TradingOperationType operationType,
        TradingUnitType unitType, decimal quantity, decimal orderPrice, decimal marketPrice, bool forceMarketOrder = false)
    {
        var amount = quantity;
        if (unitType == TradingUnitType.Lot)
        {
            amount = quantity * GetReferencePrice(orderPrice, marketPrice, forceMarketOrder);
        }

        return amount.TryFloorToPrecision(currencyPair.QuoteQuantityPrecision ?? currencyPair.PricePrecision);
    }

    /// <summary>
    /// HyperLiquid accepts at most five significant figures and at most 6 (perpetuals) or 8 (spot)
    /// decimals minus the asset's size decimals. Whole prices are always accepted.
    /// </summary>
    public static decimal RoundHyperLiquidPrice(decimal price, int sizeDecimals, bool isSpot)
    {
        if (price == decimal.Truncate(price))
        {
            return price;
        }

        var maxDecimals = Math.Max((isSpot ? 8 : 6) - sizeDecimals, 0);
        var integerDigits = price == 0 ? 1 : (int)Math.Floor(Math.Log10((double)Math.Abs(price))) + 1;
        var significantDecimals = Math.Max(5 - integerDigits, 0);
        return Math.Round(price, Math.Min(maxDecimals, significantDecimals), MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// A balance change from a trade (realized PnL, fees) counts as profit; deposits and other
    /// transfers do not.
    /// </summary>
    public static void UpdateTotalProfitIfNeeded(AccountUpdateReason reason, decimal walletBalanceChange, Asset asset,
        CumulativeAsset cumulativeAsset)
    {
        if (reason != AccountUpdateReason.Order || walletBalanceChange == 0)
        {
            return;
        }

        asset.TotalProfit += walletBalanceChange;
        cumulativeAsset.TotalProfit += walletBalanceChange;
    }

    /// <summary>
    /// The growth of an asset's cumulative realized PnL since the last update counts as profit.
    /// </summary>
    public static void UpdateTotalProfitIfNeeded(decimal previousRealizedPnl, decimal currentRealizedPnl, Asset asset,
        CumulativeAsset cumulativeAsset)
    {
        var change = currentRealizedPnl - previousRealizedPnl;
        if (change == 0)
        {
            return;
        }

        asset.TotalProfit += change;
        cumulativeAsset.TotalProfit += change;
    }

    /// <summary>
    /// A stop order waits for a trigger price: stop, stop-loss, take-profit and trailing orders, in
    /// their market and limit forms.
    /// </summary>
    public static bool IsStopOrder(this Order order) => order.Type is
        CommonOrderType.Stop or CommonOrderType.StopMarket or CommonOrderType.StopLimit or
        CommonOrderType.StopLossMarket or CommonOrderType.StopLossLimit or
        CommonOrderType.TakeProfitMarket or CommonOrderType.TakeProfitLimit or
        CommonOrderType.TrailingStopMarket or CommonOrderType.TrailingStopLimit or
        CommonOrderType.TpSlOrder or CommonOrderType.Conditional;

    /// <summary>
    /// Bitget futures product type of a pair, read from its quote asset: USDT- and USDC-margined
    /// contracts have their own types, every other quote is coin-margined.
    /// </summary>
    public static BitgetProductTypeV2 GetBitgetProductType(this CurrencyPair currencyPair)
    {
        if (Str.Equals(currencyPair.QuoteAsset, "USDT"))
        {
            return BitgetProductTypeV2.UsdtFutures;
        }

        return Str.Equals(currencyPair.QuoteAsset, "USDC") ? BitgetProductTypeV2.UsdcFutures : BitgetProductTypeV2.CoinFutures;
    }

    private static decimal GetReferencePrice(decimal orderPrice, decimal marketPrice, bool isMarket)
    {
        if (isMarket)
        {
            return marketPrice > 0 ? marketPrice : orderPrice;
        }

        return orderPrice > 0 ? orderPrice : marketPrice;
    }

    private static decimal FloorToLot(CurrencyPair currencyPair, decimal lots) =>
        currencyPair.LotQuantityStep is { } step && step > 0
            ? lots.TryFloorToPrecision(step)
            : lots.TryFloorToPrecision(currencyPair.LotQuantityPrecision);
}
