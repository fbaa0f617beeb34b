using Upbit.Net.Objects.Models;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;

/// <summary>Paired <c>GetSymbolsAsync</c> + <c>GetSymbolConfigs</c> result.</summary>
/// <param name="Symbols">Symbols returned by the first half.</param>
/// <param name="Configs">Configs returned by the second half.</param>
public record UpbitSymbolTuple(UpbitSymbol[] Symbols, UpbitSymbolConfig[] Configs);
