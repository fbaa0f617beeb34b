namespace JalbeDex.ApplicationCore.Exceptions;

/// <summary>
/// Error titles given to exchange errors that carry no title of their own.
/// </summary>
public static class ExchangeErrors
{
    public const string Unknown = "Unknown exchange error";
}
