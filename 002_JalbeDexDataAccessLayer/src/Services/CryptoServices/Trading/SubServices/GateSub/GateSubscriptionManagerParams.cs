using GateIo.Net.Objects.Models;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.GateSub;

/// <summary>
/// Параметры для инициализации менеджера подписок Gate.io.
/// </summary>
public record GateSubscriptionManagerParams(GateIoFuturesAccount UsdtFuturesAccount, GateIoFuturesAccount BtcFuturesAccount);
