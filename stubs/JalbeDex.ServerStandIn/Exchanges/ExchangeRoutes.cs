// Stand-in exchanges the project reaches with its own clients (Phemex, Lighter, TigerX): their services,
// their routes, and the test-only routes that feed their market (mapped only when a test builds the
// stand-in with withTestRoutes: true).
namespace JalbeDex.ServerStandIn.Exchanges;

public static class ExchangeRoutes
{
    public static void AddExchangeStandIns(this IServiceCollection services)
    {
        services.AddSingleton<ExchangeMarketStore>();
        services.AddSingleton<LighterTransactions>();
        services.AddSingleton<LighterAccounts>();
        services.AddSingleton<TigerXAccounts>();
    }

    public static void MapExchangeRoutes(this WebApplication app)
    {
        app.UseWebSockets();
        app.MapPhemexRoutes();
        app.MapLighterRoutes();
        app.MapTigerXRoutes();
    }

    /// <summary>
    /// test/exchanges/{exchange}/markets, /book, /trades, /candles: the instruments, book levels (size 0
    /// removes one), trades and candles of the market the exchange's routes answer from;
    /// test/exchanges/lighter/accounts: a Lighter account's balances, positions and open orders; and
    /// test/exchanges/tigerx/keys: an api key and secret the TigerX stand-in accepts.
    /// </summary>
    public static void MapExchangeTestRoutes(this WebApplication app)
    {
        const string prefix = "test/exchanges/{exchange}/";
        app.MapPost(prefix + "markets", (string exchange, List<StandInMarket> markets, ExchangeMarketStore store) =>
        {
            if (!ExchangeMarketStore.Exchanges.Contains(exchange, StringComparer.OrdinalIgnoreCase))
                return Results.NotFound();
            store.AddMarkets(exchange, markets);
            return Results.Ok();
        });
        app.MapPost(prefix + "book", (string exchange, StandInBookFeed feed, ExchangeMarketStore store) =>
            store.FeedBook(exchange, feed) ? Results.Ok() : Results.NotFound());
        app.MapPost(prefix + "trades", (string exchange, StandInTradesFeed feed, ExchangeMarketStore store) =>
            store.FeedTrades(exchange, feed) ? Results.Ok() : Results.NotFound());
        app.MapPost(prefix + "candles", (string exchange, StandInCandlesFeed feed, ExchangeMarketStore store) =>
            store.FeedCandles(exchange, feed) ? Results.Ok() : Results.NotFound());
        app.MapPost("test/exchanges/lighter/accounts", (LighterAccountFeed account, LighterAccounts accounts) =>
        {
            accounts.Feed(account);
            return Results.Ok();
        });
        app.MapPost("test/exchanges/tigerx/keys", (TigerXAccounts.KeyBody body, TigerXAccounts accounts) =>
        {
            if (string.IsNullOrEmpty(body.Key) || string.IsNullOrEmpty(body.Secret))
                return Results.BadRequest();
            accounts.AddKey(body.Key, body.Secret);
            return Results.Ok();
        });
    }
}
