using System;
using System.Collections.Generic;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist.Socket;

namespace JalbeDex.ApplicationCore.Utilities;

/// <summary>
/// Сопоставляет биржи и типы рынка клиента с целочисленными кодами сервера наблюдения за рынком
/// (<see cref="Primitives.Enums.Trade.CommonExchangeType" /> и <see cref="Primitives.Enums.Trade.MarketType" />
/// соответственно).
/// </summary>
public static class WatchlistMarketSubscriptionMapper
{
    /// <summary>
    /// Код биржи <paramref name="exchange" /> по совпадению с <see cref="Primitives.Enums.Trade.CommonExchangeType" />
    /// (тот же порядок нумерации, что на клиенте).
    /// </summary>
    public static bool TryMapExchangeToServerIndex(CommonExchangeType exchange, out int index)
    {
        // Exchanges outside the watchlist-supported set get -1 and are skipped by
        // AggregateFromKeys.
        if (!ExchangeUtils.JalbeDexWatchlistSupportedExchanges.Contains(exchange))
        {
            index = -1;
            return false;
        }

        // The server code is the enum's numeric value, so renumbering CommonExchangeType changes
        // what is sent to the server.
        index = (int)exchange;
        return true;
    }

    /// <summary>
    /// Проверяет, является ли <paramref name="index" /> значением, которое ожидает сервер в Socket.IO
    /// (то же, что и у <see cref="Primitives.Enums.Trade.CommonExchangeType" />).
    /// </summary>
    public static bool TryMapServerIndexToExchange(int index, out CommonExchangeType exchange)
    {
        if (!Enum.IsDefined(typeof(CommonExchangeType), index))
        {
            // Binance is only a placeholder for the out value; callers must check the return
            // value.
            exchange = CommonExchangeType.Binance;
            return false;
        }

        exchange = (CommonExchangeType)index;
        return true;
    }

    /// <summary>
    /// Код типа рынка: <see cref="Primitives.Enums.Trade.MarketType.Spot" /> = 0,
    /// <see cref="Primitives.Enums.Trade.MarketType.Futures" /> = 1.
    /// </summary>
    public static int MapMarketTypeToServerIndex(MarketType marketType)
    {
        // Any market type other than Spot and Futures falls back to the Spot code 0, so it can
        // merge with a real Spot subscription.
        return marketType switch
        {
            MarketType.Spot => 0,
            MarketType.Futures => 1,
            _ => 0,
        };
    }

    /// <summary>
    /// Строит список подписок сервера, двигаясь по биржам и типам рынка из <paramref name="keys" />
    /// (дубликаты из-за списка рабочих пространств объединяются). Порядок: по возрастанию по номеру биржи, затем по типу рынка.
    /// </summary>
    public static List<MarketSubscriptionDto> AggregateFromKeys(IEnumerable<ExchangeAndMarketTypeKey> keys)
    {
        // Deduplication uses the mapped codes, so two keys mapping to the same codes, e.g. an
        // unknown market type and Spot on one exchange, yield one entry.
        var distinct = new HashSet<(int Exchange, int MarketType)>();
        var resultList = new List<MarketSubscriptionDto>();

        foreach (var key in keys)
        {
            if (!TryMapExchangeToServerIndex(key.ExchangeType, out var exchangeIndex))
            {
                continue;
            }

            var marketIndex = MapMarketTypeToServerIndex(key.MarketType);
            if (!distinct.Add((exchangeIndex, marketIndex)))
            {
                continue;
            }

            resultList.Add(new MarketSubscriptionDto
            {
                Exchange = exchangeIndex,
                MarketType = marketIndex,
            });
        }

        // Sorting gives a stable order independent of input order, e.g. (2,1), (0,1), (0,0)
        // becomes (0,0), (0,1), (2,1).
        resultList.Sort(static (a, b) =>
        {
            var byExchange = a.Exchange.CompareTo(b.Exchange);
            return byExchange != 0 ? byExchange : a.MarketType.CompareTo(b.MarketType);
        });

        return resultList;
    }
}
