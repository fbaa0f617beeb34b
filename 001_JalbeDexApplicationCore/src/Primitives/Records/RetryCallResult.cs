/*
 * The outcome of a call: Success carries data with a null error, and Fail carries an error message
 * plus optional data.
 */
namespace JalbeDex.ApplicationCore.Primitives.Records;

public sealed record class RetryCallResult<T>(
    T? Data,
    bool IsSuccess,
    string? Error
)
{
    public static RetryCallResult<T> Success(T data)
        => new(data, true, null);

    public static RetryCallResult<T> Fail(string error, T? data = default)
        => new(data, false, error);
}
