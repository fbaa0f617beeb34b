// Stand-in for HyperLiquid.Net (not served here): the HyperLiquid futures API groups, answering from the stand-in exchange market
// "HyperLiquid"/"Futures".
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using CryptoExchange.Net.StandIn;
using HyperLiquid.Net.Clients.SpotApi;
using HyperLiquid.Net.Enums;
using HyperLiquid.Net.Objects;
using HyperLiquid.Net.Objects.Models;

namespace HyperLiquid.Net.Clients.FuturesApi
{
    public class HyperLiquidRestClientFuturesApi
    {
        internal HyperLiquidRestClientFuturesApi(StandInMarket market)
        {
            Account = new HyperLiquidRestClientFuturesApiAccount(market);
            ExchangeData = new HyperLiquidRestClientFuturesApiExchangeData(market);
            Trading = new HyperLiquidRestClientFuturesApiTrading(market);
        }

        public HyperLiquidRestClientFuturesApiAccount Account { get; }
        public HyperLiquidRestClientFuturesApiExchangeData ExchangeData { get; }
        public HyperLiquidRestClientFuturesApiTrading Trading { get; }
    }

    public class HyperLiquidRestClientFuturesApiAccount
    {
        private readonly StandInMarket _market;

        internal HyperLiquidRestClientFuturesApiAccount(StandInMarket market)
        {
            _market = market;
        }

        public Task<WebCallResult<HyperLiquidFuturesAccount>> GetAccountInfoAsync(string? address = null, CancellationToken ct = default)
        {
            var account = HyperLiquidMap.Account(_market);
            return StandInCall.Ok(_market, "info/clearinghouseState", new HyperLiquidFuturesAccount
            {
                MarginSummary = account.MarginSummary,
                Withdrawable = account.Withdrawable,
                Positions = account.AssetPositions
            }, HttpMethod.Post);
        }
    }

    public class HyperLiquidRestClientFuturesApiExchangeData
    {
        private readonly StandInMarket _market;

        internal HyperLiquidRestClientFuturesApiExchangeData(StandInMarket market)
        {
            _market = market;
        }

        public Task<WebCallResult<HyperLiquidFuturesExchangeInfoAndTickers>> GetExchangeInfoAndTickersAsync(CancellationToken ct = default)
            => StandInCall.Ok(_market, "info/metaAndAssetCtxs", new HyperLiquidFuturesExchangeInfoAndTickers
            {
                ExchangeInfo = new HyperLiquidFuturesExchangeInfo
                {
                    Symbols = _market.Instruments.Select(i => new HyperLiquidFuturesSymbol
                    {
                        Name = i.Symbol, QuantityDecimals = i.QuantityPrecision, MaxLeverage = i.MaxLeverage, IsDelisted = !i.Trading
                    }).ToArray()
                },
                Tickers = _market.Tickers().Select(HyperLiquidMap.Ticker<HyperLiquidFuturesTicker>).ToArray()
            }, HttpMethod.Post);

        public Task<WebCallResult<HyperLiquidKline[]>> GetKlinesAsync(string symbol, KlineInterval interval, DateTime startTime, DateTime endTime,
            CancellationToken ct = default)
            => StandInCall.Ok(_market, "info/candleSnapshot", _market.Klines(symbol, HyperLiquidMap.Interval(interval), startTime, endTime)
                .Select(HyperLiquidMap.Kline).ToArray(), HttpMethod.Post);
    }

    public class HyperLiquidRestClientFuturesApiTrading : HyperLiquidRestClientTradingBase
    {
        internal HyperLiquidRestClientFuturesApiTrading(StandInMarket market) : base(market)
        {
        }

        /// <summary>Sets the leverage of a symbol (the stand-in exchange keeps cross margin only; the margin type is not kept).</summary>
        public async Task<WebCallResult> SetLeverageAsync(string symbol, int leverage, MarginType marginType, CancellationToken ct = default)
            => (await StandInCall.From(Market, "exchange/updateLeverage", Market.SetLeverage(symbol, leverage), l => l)).AsDataless();
    }

    public class HyperLiquidSocketClientFuturesApi
    {
        internal HyperLiquidSocketClientFuturesApi(StandInMarket market)
        {
            ExchangeData = new HyperLiquidSocketClientExchangeData(market);
            Trading = new HyperLiquidSocketClientFuturesApiTrading(market);
        }

        public HyperLiquidSocketClientExchangeData ExchangeData { get; }
        public HyperLiquidSocketClientFuturesApiTrading Trading { get; }
    }

    public class HyperLiquidSocketClientFuturesApiTrading
    {
        private readonly StandInMarket _market;

        internal HyperLiquidSocketClientFuturesApiTrading(StandInMarket market)
        {
            _market = market;
        }

        /// <summary>The futures account (margin and every open position) as it stands, each time a position or balance changes.</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToBalanceAndPositionUpdatesAsync(string? address, string? dex,
            Action<DataEvent<HyperLiquidPositionUpdate>> onMessage, CancellationToken ct = default)
            => StandInCall.Subscribed(UpdateSubscription.Combine(
                _market.OnPosition(p => onMessage(Event(address))),
                _market.OnBalance(b => onMessage(Event(address)))));

        private DataEvent<HyperLiquidPositionUpdate> Event(string? address)
            => new(new HyperLiquidPositionUpdate { User = address ?? string.Empty, Data = HyperLiquidMap.Account(_market) }, null,
                SocketUpdateType.Update, DateTime.UtcNow);
    }
}
