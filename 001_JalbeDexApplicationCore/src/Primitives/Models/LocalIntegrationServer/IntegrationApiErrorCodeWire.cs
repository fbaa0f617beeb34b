/*
 * Exposes an IntegrationApiErrorCode on the wire as a plain integer by casting the enum to its
 * numeric value.
 */
using System.Text.Json.Serialization;
using JalbeDex.ApplicationCore.Primitives.Enums.LocalIntegrationServer;

namespace JalbeDex.ApplicationCore.Primitives.Models.LocalIntegrationServer;

public static class IntegrationApiErrorCodeWire
{
    public static int ToJsonValue(IntegrationApiErrorCode code) => (int)code;
}
