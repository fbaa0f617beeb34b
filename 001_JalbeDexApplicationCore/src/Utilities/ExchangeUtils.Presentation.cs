using System;
using System.Collections.Generic;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.ApplicationCore.Utilities;

public static partial class ExchangeUtils
{
    /// <summary>
    /// Exchanges the trade service has a trading sub-service for.
    /// </summary>
    public static IReadOnlySet<CommonExchangeType> TradeSupportedExchanges { get; } = new HashSet<CommonExchangeType>
    {
        CommonExchangeType.Binance,
        CommonExchangeType.Bybit,
        CommonExchangeType.OKX,
        CommonExchangeType.Kucoin,
        CommonExchangeType.Gate,
        CommonExchangeType.Bitget,
        CommonExchangeType.Mexc,
        CommonExchangeType.Aster,
        CommonExchangeType.HyperLiquid,
        CommonExchangeType.Lighter,
        CommonExchangeType.Blofin,
        CommonExchangeType.HTX
    };

    /// <summary>
    /// Trade-supported exchanges whose trading sub-service handles only some markets; an exchange
    /// not listed here trades every market.
    /// </summary>
    public static IReadOnlyDictionary<CommonExchangeType, IReadOnlySet<MarketType>> PartialTradeSupportedExchanges { get; } =
        new Dictionary<CommonExchangeType, IReadOnlySet<MarketType>>
        {
            [CommonExchangeType.Lighter] = new HashSet<MarketType> { MarketType.Futures },
            [CommonExchangeType.Blofin] = new HashSet<MarketType> { MarketType.Futures },
            [CommonExchangeType.HTX] = new HashSet<MarketType> { MarketType.Futures }
        };

    /// <summary>
    /// Converts a UTC time to the given time zone.
    /// </summary>
    public static DateTime FromUtc(this DateTime utcTime, TimeZoneInfo timeZone) =>
        TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utcTime, DateTimeKind.Utc), timeZone);
}
