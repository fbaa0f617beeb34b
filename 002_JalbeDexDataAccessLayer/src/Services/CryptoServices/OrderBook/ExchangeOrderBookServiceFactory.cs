/*
 * Factory delegate that builds an order book service for a currency pair, given the refresh
 * service it works with.
 */
using CryptoExchange.Net.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Interfaces.OrderBook;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;
public delegate ExchangeOrderBookService CreateExchangeOrderBookService(
    CurrencyPair currencyPair,
    IOrderBookRefreshService refreshService);
