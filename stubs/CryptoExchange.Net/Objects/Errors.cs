// Stand-in for CryptoExchange.Net (not served here): the error shapes a failed call carries.
using CryptoExchange.Net.Objects.Errors;

namespace CryptoExchange.Net.Objects
{
    public abstract class Error
    {
        protected Error(string? errorCode, ErrorInfo errorInfo, Exception? exception)
        {
            ErrorCode = errorCode;
            ErrorType = errorInfo.ErrorType;
            IsTransient = errorInfo.IsTransient;
            Message = errorInfo.Message;
            ErrorDescription = errorInfo.Message;
            Exception = exception;
        }

        public int? Code { get; set; }
        public string? ErrorCode { get; set; }
        public ErrorType ErrorType { get; set; }
        public bool IsTransient { get; set; }
        public string? Message { get; set; }
        public string? ErrorDescription { get; set; }
        public Exception? Exception { get; set; }

        public override string ToString() => $"[{GetType().Name}.{ErrorType}] {Code?.ToString() ?? ErrorCode}: {Message ?? ErrorDescription}";
    }

    /// <summary>An error the exchange answered with.</summary>
    public class ServerError : Error
    {
        public ServerError(int errorCode, ErrorInfo errorInfo, Exception? exception = null) : base(errorCode.ToString(), errorInfo, exception)
        {
            Code = errorCode;
        }

        public ServerError(string errorCode, ErrorInfo errorInfo, Exception? exception = null) : base(errorCode, errorInfo, exception)
        {
        }
    }

    /// <summary>An error on the way to the exchange.</summary>
    public class WebError : Error
    {
        public WebError(string message, Exception? exception = null)
            : base(null, new ErrorInfo(ErrorType.NetworkError, true, message), exception)
        {
        }
    }

    /// <summary>A call the client refused before sending (bad arguments).</summary>
    public class ArgumentError : Error
    {
        public ArgumentError(string message)
            : base(null, new ErrorInfo(ErrorType.InvalidParameter, false, message), null)
        {
        }
    }
}

namespace CryptoExchange.Net.Objects.Errors
{
    public enum ErrorType
    {
        Unknown,
        NotAvailable,
        Unauthorized,
        NetworkError,
        InvalidParameter,
        UnknownSymbol,
        InsufficientBalance,
        UnknownOrder,
        RejectedOrder
    }

    public class ErrorInfo
    {
        public ErrorInfo(ErrorType errorType, bool isTransient, string? message = null, params string[] errorCodes)
        {
            ErrorType = errorType;
            IsTransient = isTransient;
            Message = message;
            ErrorCodes = errorCodes;
        }

        public ErrorType ErrorType { get; }
        public bool IsTransient { get; }
        public string? Message { get; }
        public string[] ErrorCodes { get; }
    }

    public static class ErrorMapping
    {
        /// <summary>Code of the error given when a call needs a socket connection that is not open.</summary>
        public const int WebsocketNotOpenedCode = 1;
    }
}
