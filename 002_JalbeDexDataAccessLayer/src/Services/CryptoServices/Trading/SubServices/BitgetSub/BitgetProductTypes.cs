using Bitget.Net.Enums;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.DataAccessLayer;

/// <summary>
/// Bitget futures product type of a pair, read from its quote asset: USDT- and USDC-margined
/// contracts have their own types, every other quote is coin-margined.
/// </summary>
public static class BitgetProductTypes
{
    public static BitgetProductTypeV2 GetBitgetProductType(this CurrencyPair currencyPair)
    {
        if (Str.Equals(currencyPair.QuoteAsset, "USDT"))
        {
            return BitgetProductTypeV2.UsdtFutures;
        }

        return Str.Equals(currencyPair.QuoteAsset, "USDC") ? BitgetProductTypeV2.UsdcFutures : BitgetProductTypeV2.CoinFutures;
    }
}
