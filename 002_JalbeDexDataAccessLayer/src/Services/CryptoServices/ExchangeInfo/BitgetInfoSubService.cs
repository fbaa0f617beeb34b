/*
 * Loads Bitget trading-pair metadata and turns it into common CurrencyPair records for the spot
 * and futures markets. BuildInitializationTasks starts one spot symbol request and a list of
 * futures contract requests, all on a REST client fetched once in the constructor. MapSpot takes a
 * symbol array and MapFutures takes a list of contract arrays, the shape of those requests'
 * results. Each mapper keeps only tradable entries before copying limits, precisions and tick
 * sizes onto the shared model.
 */
using Bitget.Net.Clients;
using Bitget.Net.Enums;
using Bitget.Net.Enums.V2;
using Bitget.Net.Interfaces.Clients;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings.BitgetMap;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;

public sealed class BitgetInfoSubService : ExchangeInfoSubServiceBase<
    Bitget.Net.Objects.Models.V2.BitgetSymbol[],
    Bitget.Net.Objects.Models.V2.BitgetContract[]>
{
    /// <summary>
    /// Set only in the constructor, and every request in this class goes through it.
    /// </summary>
    private readonly IBitgetRestClient _bitget;
    public override CommonExchangeType ExchangeType => CommonExchangeType.Bitget;
    public override string AlternativeFeeAsset => Consts.BgbAssetType;
    public override string MainStableCoin => Consts.MainStableCoin;

    public BitgetInfoSubService(ExchangeAvailabilityService availability, ECC ecc, ILogger<BitgetInfoSubService> logger) : base(availability, logger)
    {
        // Only the REST part of the tuple is kept; the second element is dropped since no method
        // here uses it.
        var (rest, _) = ecc.Bitget(ExchangeClientVariant.ExchangeInfo);
        _bitget = rest;
    }

    /// <summary>
    /// There are two futures requests, USDT-margined and coin-margined, so MapFutures receives two
    /// contract arrays and flattens them into one list.
    /// </summary>
    protected override ExchangeInfoInitializationTasks<
        Bitget.Net.Objects.Models.V2.BitgetSymbol[],
        Bitget.Net.Objects.Models.V2.BitgetContract[]> BuildInitializationTasks(CancellationToken ct) =>
        new(_bitget.SpotApiV2.ExchangeData.GetSymbolsAsync(ct: ct),
            [ _bitget.FuturesApiV2.ExchangeData.GetContractsAsync(BitgetProductTypeV2.UsdtFutures, ct: ct),
              _bitget.FuturesApiV2.ExchangeData.GetContractsAsync(BitgetProductTypeV2.CoinFutures, ct: ct)
            ]);

    /// <summary>
    /// Only symbols in Trading status pass, so Status is always mapped from Trading. Missing
    /// quantity precisions become 0, and the tick size is derived from the price precision rather
    /// than read directly.
    /// </summary>
    protected override List<CurrencyPair> MapSpot(Bitget.Net.Objects.Models.V2.BitgetSymbol[] data) =>
        data.Where(b => b.Status == SymbolStatus.Trading)
            .Select(b => new CurrencyPair
            {
                Symbol            = b.Symbol,
                BaseAsset         = b.BaseAsset,
                QuoteAsset        = b.QuoteAsset,
                ExchangeType      = CommonExchangeType.Bitget,
                MarketType        = MarketType.Spot,
                Status            = BitgetTradeMapper.ToCommon(b.Status),
                MinLotFilter      = b.MinOrderQuantity,
                MaxLotFilter      = b.MaxOrderQuantity,
                LotQuantityPrecision    = b.QuantityPrecision ?? 0,
                QuoteQuantityPrecision  = b.QuoteQuantityPrecision ?? 0,
                MinNotional       = b.MinOrderValue,
                TickSize          = TradeUtilities.GetTickSizeByPrecision(b.PricePrecision),
            }).ToList();

    /// <summary>
    /// The arrays from both futures requests are flattened, null entries are skipped, and only
    /// Normal perpetual contracts are kept. No maximum lot is read, so MaxLotFilter is 0. Quote
    /// precision is counted from the decimal places of PriceStep, while lot precision comes
    /// straight from QuantityDecimals.
    /// </summary>
    protected override List<CurrencyPair> MapFutures(
        List<Bitget.Net.Objects.Models.V2.BitgetContract[]> data) =>
        data.SelectMany(x => x)
            .Where(b => b is not null &&
                        b.Status   == FuturesSymbolStatus.Normal &&
                        b.ContractType == Bitget.Net.Enums.V2.ContractType.Perpetual)
            .Select(b => new CurrencyPair
            {
                Symbol            = b.Symbol,
                BaseAsset         = b.BaseAsset,
                QuoteAsset        = b.QuoteAsset,
                ExchangeType      = CommonExchangeType.Bitget,
                MarketType        = MarketType.Futures,
                Status            = BitgetTradeMapper.ToCommon(b.Status),
                MinLotFilter      = b.MinOrderQuantity,
                MaxLotFilter      = 0,
                LotQuantityPrecision    = b.QuantityDecimals,
                QuoteQuantityPrecision  = TradeUtilities.GetDecimalPlaces(b.PriceStep),
                MinNotional       = b.MinTradeValue,
                TickSize          = TradeUtilities.GetTickSizeByPrecision(b.PriceDecimals),
            }).ToList();
}
