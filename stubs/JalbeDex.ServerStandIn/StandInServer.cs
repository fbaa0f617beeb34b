// Stand-in for the product's own server: builds the web program and maps its routes.
using JalbeDex.ServerStandIn.Exchanges;

namespace JalbeDex.ServerStandIn;

public static class StandInServer
{
    /// <summary>
    /// Listens where --urls says (loopback only by default). The test-only routes (granting a licence)
    /// are mapped only when a test's own code asks for them; no argument or setting turns them on.
    /// </summary>
    public static WebApplication Build(string[] args, bool withTestRoutes = false)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls("http://127.0.0.1:5080");
        // HTTP/1.1 for the REST routes and websockets, HTTP/2 (prior knowledge on plain http) for the gRPC feed;
        // the gRPC client names its scheme (http) while the connection counts as negotiated.
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            kestrel.AllowAlternateSchemes = true;
            kestrel.ConfigureEndpointDefaults(listen => listen.UsePriorKnowledgeHttp2());
        });

        builder.Services.AddSingleton<AccountStore>();
        builder.Services.AddSingleton<TokenIssuer>();
        builder.Services.AddSingleton<HeatmapStore>();
        builder.Services.AddSingleton<MarketFeedStore>();
        builder.Services.AddSingleton<AggTradeStore>();
        builder.Services.AddGrpc();
        builder.Services.AddExchangeStandIns();

        var app = builder.Build();
        app.MapUpdateRoutes();
        app.MapGeoRoutes();
        app.MapAuthenticationRoutes();
        app.MapProfileRoutes();
        app.MapSettingsRoutes();
        app.MapCerberusRoutes();
        app.MapHeatmapRoutes();
        app.MapExchangeRoutes();
        app.MapMarketFeedSocket();
        app.MapGrpcService<AggTradeFeedService>();
        if (withTestRoutes)
        {
            app.MapTestRoutes();
            app.MapExchangeTestRoutes();
        }
        return app;
    }
}
