/*
 * Wraps ILogger calls so that each message starts with ctx.Prefix. The prefix and message are
 * joined into one message template, and args stay template arguments.
 */
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Records;

namespace JalbeDex.ApplicationCore.Extensions;

public static class TicksLoggerExtensions
{
    /// <summary>
    /// The prefix becomes part of the template, so any braces in it are read as placeholders.
    /// </summary>
    public static void TicksInfo(this ILogger logger, TicksLogCtx ctx, string msg, params object[] args)
        => logger.LogInformation(ctx.Prefix + msg, args);

    public static void TicksWarn(this ILogger logger, TicksLogCtx ctx, string msg, params object[] args)
        => logger.LogWarning(ctx.Prefix + msg, args);

    public static void TicksDebug(this ILogger logger, TicksLogCtx ctx, string msg, params object[] args)
        => logger.LogDebug(ctx.Prefix + msg, args);
    
    public static void TicksError(this ILogger logger, TicksLogCtx ctx, Exception ex, string msg, params object[] args)
    {
        // A null exception goes to the overload without one, so callers may pass null even though
        // the parameter is not nullable.
        if (ex == null)
            logger.LogError(ctx.Prefix + msg, args);
        else
            logger.LogError(ex, ctx.Prefix + msg, args);
    }
    
    public static void TicksCritical(this ILogger logger, TicksLogCtx ctx, Exception ex, string msg, params object[] args)
    {
        if (ex == null)
            logger.LogCritical(ctx.Prefix + msg, args);
        else
            logger.LogCritical(ex, ctx.Prefix + msg, args);
    }
}
