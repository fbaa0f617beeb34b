// Stand-in for the product's own server, which can't be had here: the update server 003's UpdaterService
// calls, the geo-location lookup 003's GeoLocationService calls, and the sign-in, profile, settings sync,
// key and level-protection routes of 002's ServerAuthenticationService, ProfileService,
// AppConfigurationManager, RemoteEncryptionService and CerberusService, and the heatmap density feeds;
// the shared market websocket (screener, watchlist) and the gRPC aggregated-trades feed;
// and the exchanges the project reaches with its own clients (Exchanges/: Phemex's and Lighter's market
// data and Lighter's account routes, TigerX's private websockets).
// Start: dotnet run --project stubs/JalbeDex.ServerStandIn -- --urls http://127.0.0.1:5080
using JalbeDex.ServerStandIn;

StandInServer.Build(args).Run();
