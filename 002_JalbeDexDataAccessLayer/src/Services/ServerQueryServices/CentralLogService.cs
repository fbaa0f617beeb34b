using Microsoft.Extensions.Logging;

namespace JalbeDex.DataAccessLayer.Services.ServerQueryServices;

/// <summary>
/// One place that logs exceptions caught across the program, under the type and method they were caught in.
/// </summary>
public class CentralLogService
{
    private readonly ILoggerFactory _loggerFactory;

    public CentralLogService(ILoggerFactory loggerFactory)
    {
        _loggerFactory = loggerFactory;
    }

    public void LogException(Type source, string method, Exception exception, string? message)
    {
        _loggerFactory.CreateLogger(source).LogError(exception, "{Method}: {Message}", method, message ?? exception.Message);
    }
}
