/*
 * Bundles the pending exchange-info web calls: one spot request, a list of futures requests, and
 * an optional subscription task that stays null when omitted.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CryptoExchange.Net.Objects;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Base;

public record ExchangeInfoInitializationTasks<TSpot, TFutures>(
    Task<WebCallResult<TSpot>> Spot,
    List<Task<WebCallResult<TFutures>>> Futures,
    Task? Subscription = null
) where TSpot : class where TFutures : class;
