/*
 * Converts failed exchange call results into exceptions that carry their Error, so a caller can
 * check a result with one static call and go on only on success. The constructor is private, so
 * instances come only from these helpers.
 */
using CryptoExchange.Net.Objects;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX;

namespace JalbeDex.ApplicationCore.Exceptions;

public class ExchangeException : Exception
{
    public Error Error { get; init; }
    
    private ExchangeException(Error error) => Error = error;
    
    /// <summary>
    /// It returns void, so the compiler does not know it always throws; callers may still need a
    /// return or throw after it.
    /// </summary>
    public static void ThrowWithError(Error error)
        => throw new ExchangeException(error);
    
    public static void ThrowIfAnyNotSuccess(IList<WebCallResult> results)
    {
        // Only the first failed result is reported; an empty list, or one where every call
        // succeeded, throws nothing.
        var callResult = results.FirstOrDefault(x => !x.Success);

        if (callResult is not null)
            throw new ExchangeException(callResult.Error!);
    }
    
    public static void ThrowIfNotSuccess<T>(WebCallResult<T> result)
    {
        if (!result.Success)
            throw new ExchangeException(result.Error!);
    }
    
    public static void ThrowIfNotSuccess(WebCallResult result)
    {
        if (!result.Success)
            throw new ExchangeException(result.Error!);
    }
    
    public static void ThrowIfNotSuccess<T>(CallResult<T> result)
    {
        if (!result.Success)
            throw new ExchangeException(result.Error!);
    }
    
    public static void ThrowIfNotSuccess<T>(TigerXResult<T> result)
    {
        // The Error comes from ToError, with ExchangeErrors.Unknown passed in.
        if (!result.Success)
            throw new ExchangeException(result.ToError(ExchangeErrors.Unknown));
    }
}
