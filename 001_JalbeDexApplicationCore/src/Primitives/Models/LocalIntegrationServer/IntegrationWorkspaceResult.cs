/*
 * Outcome of an integration workspace operation: Success leaves ErrorCode and ErrorMessage null,
 * while Error sets Ok false and fills both.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.LocalIntegrationServer;

namespace JalbeDex.ApplicationCore.Primitives.Models.LocalIntegrationServer;

public readonly record struct IntegrationWorkspaceResult(
    bool Ok,
    IntegrationApiErrorCode? ErrorCode = null,
    string? ErrorMessage = null)
{
    public static IntegrationWorkspaceResult Success() => new(true);

    public static IntegrationWorkspaceResult Error(
        IntegrationApiErrorCode errorCode,
        string errorMessage) => new(false, errorCode, errorMessage);
}
