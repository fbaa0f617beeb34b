namespace JalbeDex.ApplicationCore.Retry;

/// <summary>
/// Неизменяемый результат выполнения операции с поддержкой повторов (retry).
/// Содержит итоговый статус, результат, количество попыток и сведения об ошибке.
/// </summary>
/// <typeparam name="TResult">Тип результата.</typeparam>
public sealed record RetryOutcome<TResult>(
    bool     IsSuccess,
    TResult  Result,
    int      Attempts,
    bool     IsCanceled,
    bool     IsTimeout,
    bool     IsPermanentFailure,
    Exception? Exception,
    string?  Message)
{
    /// <summary>
    /// Создаёт успешный результат с указанным значением и количеством попыток.
    /// </summary>
    public static RetryOutcome<TResult> Ok(TResult result, int attempts)
        => new(true, result, attempts, false, false, false, null, null);

    /// <summary>
    /// Создаёт результат, описывающий неуспешное выполнение.
    /// </summary>
    /// <param name="result">Значение результата при неуспехе (обычно default).</param>
    /// <param name="attempts">Количество сделанных попыток.</param>
    /// <param name="ex">Исключение, связанное с неудачей (если есть).</param>
    /// <param name="message">Дополнительное сообщение об ошибке.</param>
    /// <param name="isCanceled">Флаг отмены выполнения.</param>
    /// <param name="isTimeout">Флаг тайм-аута выполнения.</param>
    /// <param name="isPermanentFailure">Флаг окончательной (невосстановимой) ошибки.</param>
    public static RetryOutcome<TResult> Fail(
        TResult            result,
        int                attempts,
        Exception?         ex,
        string?            message,
        bool               isCanceled = false,
        bool               isTimeout = false,
        bool               isPermanentFailure = false)
        => new(false, result, attempts, isCanceled, isTimeout, isPermanentFailure, ex, message);
}
