using HTX.Net.Interfaces.Clients;

using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.HtxSub;

/// <summary>
/// Менеджер подписок для взаимодействия с биржей HTX.
/// </summary>
public class HTXSubscriptionManager : SubscriptionManagerBase
{
    /// <summary>
    /// REST-клиент HTX.
    /// </summary>
    private readonly IHTXRestClient _restClient;

    /// <summary>
    /// WebSocket-клиент HTX.
    /// </summary>
    private readonly IHTXSocketClient _socketClient;

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="HTXSubscriptionManager"/>.
    /// </summary>
    /// <param name="ecc">ECC.</param>
    /// <param name="exchangeInfoService">Информация о бирже</param>
    /// <param name="priceUpdater">Сервис обновления цен.</param>
    /// <param name="tradeSubServiceOperationsHelper">Вспомогательный сервис операций торговли.</param>
    /// <param name="tradingInformationContainer">Контейнер торговой информации.</param>
    public HTXSubscriptionManager(ECC ecc, ExchangeInfoService exchangeInfoService, PriceUpdater priceUpdater,
        TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper,
        TradingInformationContainer tradingInformationContainer) : base(ecc, exchangeInfoService, priceUpdater,
        tradeSubServiceOperationsHelper, tradingInformationContainer)
    {
        // Both clients are assigned null here and nothing in this class sets them again, so any
        // code that reads them must handle null.
        _restClient = null;
        _socketClient = null;
    }

    /// <summary>
    /// Completes at once without opening any stream, whatever environment is passed, so callers
    /// awaiting it get no account updates from HTX.
    /// </summary>
    public override Task StartSubscriptionsAsync(ApplicationCore.Primitives.Models.ExchangeInfo.ExchangeEnvironment environment)
        => Task.CompletedTask;

    /// <summary>
    /// Completes at once, since the start method opens nothing that would need closing.
    /// </summary>
    public override Task StopSubscriptionsAsync()
        => Task.CompletedTask;
}
