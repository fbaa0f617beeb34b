// Stand-in for Lighter's sendTx (with LighterRoutes): applies a sent transaction to the account a test fed (LighterAccounts) and to
// the market it trades on (ExchangeMarketStore), or refuses it. The signed tx_info is read as a JSON object whose fields carry the
// names of LighterTransactionSigner's parameters (AccountIndex, MarketIndex, ClientOrderIndex, BaseAmount, Price, IsAsk, Type,
// TimeInForce, ReduceOnly, TriggerPrice, OrderExpiry; Index, InitialMarginFraction, Time), in any case, with or without underscores;
// amounts and prices are integers scaled by the market's size and price decimals, order types and times in force are the signer's
// enums. What it reads: a new order, which trades at once with the book levels it crosses (limit and market orders; a market or
// immediate-or-cancel order keeps no rest, a post-only one that would trade is refused) and otherwise rests as an open order (trigger
// orders rest untriggered); a
// change (Index with BaseAmount) or cancel (Index alone) of an open order; a leverage change (InitialMarginFraction, in 1/10000);
// and an immediate cancel of all orders (TimeInForce 0 and Time, no market). Anything else, and an account, market or order nobody
// fed, is refused.
using System.Text.Json;
using Order = JalbeDex.ServerStandIn.Exchanges.LighterAccountFeed.Order;
using Position = JalbeDex.ServerStandIn.Exchanges.LighterAccountFeed.Position;

namespace JalbeDex.ServerStandIn.Exchanges;

public static class LighterTransactionApplier
{
    /// <summary>Applies the transaction; null when it was applied, else why it is refused.</summary>
    public static string? Apply(string txInfo, ExchangeMarketStore store, LighterAccounts accounts, LighterTransactions transactions)
    {
        var fields = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
        try
        {
            using var document = JsonDocument.Parse(txInfo);
            if (document.RootElement.ValueKind != JsonValueKind.Object)
                return "tx_info is not a JSON object";
            foreach (var field in document.RootElement.EnumerateObject())
            {
                if (field.Value.ValueKind is JsonValueKind.Number or JsonValueKind.True or JsonValueKind.False)
                    fields[field.Name.Replace("_", "")] = field.Value.ValueKind == JsonValueKind.Number ? field.Value.GetDecimal()
                        : field.Value.ValueKind == JsonValueKind.True ? 1 : 0;
            }
        }
        catch (JsonException)
        {
            return "tx_info is not JSON";
        }
        decimal? Read(string name) => fields.TryGetValue(name, out var value) ? value : null;

        lock (accounts)
        {
            if (Read("AccountIndex") is not { } accountIndex || accounts.Find((long)accountIndex) is not { } account)
                return "account not found";
            var market = Read("MarketIndex") is { } marketIndex ? store.FindById(LighterRoutes.Exchange, (int)marketIndex) : null;
            if (Read("MarketIndex") != null && market == null)
                return "market not found";
            var orders = account.Orders.ToList();
            var positions = account.Positions.ToList();
            var refused = market switch
            {
                not null when Read("IsAsk") is { } isAsk && Read("BaseAmount") is { } baseAmount =>
                    Create(market, isAsk == 1, Scaled(baseAmount, market.SizeDecimals), Read, store, orders, positions,
                        transactions.NextOrderIndex(account.Orders.Select(o => o.OrderIndex).DefaultIfEmpty().Max())),
                not null when Read("Index") is { } index && orders.FindIndex(o => o.MarketId == market.MarketId && o.OrderIndex == (long)index) is var at =>
                    at < 0 ? "order not found" : Change(market, orders, at, Read),
                not null when Read("InitialMarginFraction") is { } fraction => Leverage(market, positions, fraction / 10_000m),
                null when Read("TimeInForce") == 0 && Read("Time") != null => Clear(orders),
                _ => "transaction not understood"
            };
            if (refused != null)
                return refused;
            accounts.Feed(new LighterAccountFeed
            {
                AccountIndex = account.AccountIndex, Collateral = account.Collateral, TotalMargin = account.TotalMargin,
                Assets = account.Assets, Positions = positions, Orders = orders
            });
            return null;
        }
    }

    private static string? Create(StandInMarket market, bool ask, decimal size, Func<string, decimal?> read, ExchangeMarketStore store, List<Order> orders,
        List<Position> positions, long orderIndex)
    {
        var (price, type, timeInForce) = (Scaled(read("Price") ?? 0, market.PriceDecimals), (int)(read("Type") ?? 0), (int)(read("TimeInForce") ?? 1));
        var position = positions.FirstOrDefault(p => p.MarketId == market.MarketId);
        var held = position == null ? 0 : position.Quantity * position.Sign;
        var reduceOnly = read("ReduceOnly") == 1;
        if (reduceOnly && (held == 0 || held > 0 != ask))
            return "reduce-only order would not reduce the position";
        if (reduceOnly)
            size = Math.Min(size, Math.Abs(held));
        if (size <= 0)
            return "base amount must be above zero";
        var rest = size;
        var taken = new List<(decimal Price, decimal Size, decimal Left)>();
        var (bids, asks, _) = store.Book(LighterRoutes.Exchange, market.Symbol);
        foreach (var level in type > 1 ? [] : ask ? bids : asks)
        {
            if (rest == 0 || (ask ? level.Price < price : level.Price > price))
                break;
            var take = Math.Min(rest, level.Size);
            taken.Add((level.Price, take, level.Size - take));
            rest -= take;
        }
        if (taken.Count > 0 && timeInForce == 2)
            return "post-only order would trade at once";
        if (taken.Count == 0 && type == 1)
            return "no book level to trade with";
        if (taken.Count > 0)
        {
            var levels = taken.Select(t => new[] { t.Price, t.Left }).ToList();
            store.FeedBook(LighterRoutes.Exchange, new StandInBookFeed { Symbol = market.Symbol, Bids = ask ? levels : [], Asks = ask ? [] : levels });
            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            store.FeedTrades(LighterRoutes.Exchange, new StandInTradesFeed { Symbol = market.Symbol, Trades = taken.Select(t => new StandInTrade(now, !ask, t.Price, t.Size)).ToList() });
            var filled = (size - rest) * (ask ? -1 : 1);
            var after = held + filled;
            var entry = after == 0 ? 0
                : held == 0 || Math.Sign(held) == Math.Sign(filled) ? (Math.Abs(held) * (position?.AvgEntryPrice ?? 0) + taken.Sum(t => t.Price * t.Size)) / Math.Abs(after)
                : Math.Sign(after) == Math.Sign(held) ? position!.AvgEntryPrice : taken[^1].Price;
            positions.RemoveAll(p => p.MarketId == market.MarketId);
            positions.Add(new Position(market.MarketId, market.Symbol, entry, Math.Abs(after), Math.Sign(after), position?.InitialMarginFraction ?? 0,
                position?.AllocatedMargin ?? 0, position?.LiquidationPrice ?? 0, position?.AutoDeleverage ?? false));
        }
        if (rest > 0 && (type > 1 || type == 0 && timeInForce != 0))
            orders.Add(new Order(market.MarketId, orderIndex, (long)(read("ClientOrderIndex") ?? 0), size, rest, price, ask, type, timeInForce, reduceOnly,
                Scaled(read("TriggerPrice") ?? 0, market.PriceDecimals), (long)(read("OrderExpiry") ?? 0)));
        return null;
    }

    private static string? Change(StandInMarket market, List<Order> orders, int at, Func<string, decimal?> read)
    {
        if (read("BaseAmount") is not { } baseAmount)
        {
            orders.RemoveAt(at);
            return null;
        }
        var order = orders[at];
        var size = Scaled(baseAmount, market.SizeDecimals);
        if (size <= 0)
            return "base amount must be above zero";
        orders[at] = order with
        {
            InitialBaseAmount = order.InitialBaseAmount - order.RemainingBaseAmount + size, RemainingBaseAmount = size,
            Price = read("Price") is { } price ? Scaled(price, market.PriceDecimals) : order.Price,
            TriggerPrice = read("TriggerPrice") is { } trigger ? Scaled(trigger, market.PriceDecimals) : order.TriggerPrice
        };
        return null;
    }

    private static string? Leverage(StandInMarket market, List<Position> positions, decimal fraction)
    {
        if (fraction <= 0 || fraction > 1)
            return "initial margin fraction out of range";
        var at = positions.FindIndex(p => p.MarketId == market.MarketId);
        if (at < 0)
            positions.Add(new Position(market.MarketId, market.Symbol, 0, 0, 0, fraction, 0, 0, false));
        else
            positions[at] = positions[at] with { InitialMarginFraction = fraction };
        return null;
    }

    private static string? Clear(List<Order> orders)
    {
        orders.Clear();
        return null;
    }

    private static decimal Scaled(decimal value, int decimals)
    {
        var scaled = value;
        for (var i = 0; i < decimals; i++)
            scaled /= 10m;
        return scaled;
    }
}
