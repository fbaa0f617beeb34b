/*
 * A disposable order book control. Initialize prepares it, Reset takes a currency pair, and Load
 * and Save move its state through an OrderBookStateSaveModel.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.OrderBook;
using System;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.OrderBook;

public interface IOrderBookControl : IDisposable
{
    void Initialize();
    void Reset(CurrencyPair currencyPair);
    IOrderBookRefreshService OrderBookRefreshService { get; }

    void Load(OrderBookStateSaveModel saveModel);
    void Save(OrderBookStateSaveModel saveModel);
}
