namespace JalbeDex.ApplicationCore.Primitives.Enums.LocalIntegrationServer;

/// <summary>
/// Error codes returned by the local integration API.
/// </summary>
public enum IntegrationApiErrorCode
{
    /// <summary>
    /// Codes start at 1000 and are fixed, since clients outside the process may compare them.
    /// </summary>
    InvalidJson = 1000,

    EmptyRequest = 1001,

    MissingMethod = 1002,

    MissingParameters = 1003,

    UnknownMethod = 1004,

    UnknownSymbolOrMarket = 1005,

    NoExchangesForPair = 1006,

    NoWorkspaceWindow = 1007,

    /// <summary>
    /// Add new error codes at 1009 and above; never reuse a number.
    /// </summary>
    InstrumentSetCreationFailed = 1008
}
