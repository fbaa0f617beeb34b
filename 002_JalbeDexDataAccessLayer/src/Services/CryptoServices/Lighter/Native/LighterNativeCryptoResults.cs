namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter.Native;

/// <summary>
/// Signed Lighter transaction result.
/// </summary>
public sealed record SignedLighterTx(byte TxType, string TxInfo, string TxHash, string MessageToSign);

/// <summary>
/// Generated Lighter API key pair.
/// </summary>
public sealed record GeneratedLighterApiKey(string PrivateKey, string PublicKey);

/// <summary>
/// Native Lighter signer error returned from lighter-go.
/// </summary>
public sealed class LighterSignerException : Exception
{
    /// <summary>
    /// Carries only the native error text with a prefix describing the operation that failed.
    /// </summary>
    public LighterSignerException(string message)
        : base(message) {}
}
