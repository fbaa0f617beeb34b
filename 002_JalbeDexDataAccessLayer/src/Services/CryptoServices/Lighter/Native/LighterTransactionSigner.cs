/*
 * Wraps the native signer library so managed code can sign exchange transactions for one account
 * and one API-key slot. The constructor registers a client in the native library using the URL,
 * private key and chain id, and every later call names that client only by the
 * apiKeyIndex/accountIndex pair. Each signing method turns its managed arguments into native
 * integers and flags and calls the binding while holding a per-instance lock. It then hands the
 * returned struct to ToSignedTx, which either builds a SignedLighterTx or throws, and frees the
 * native buffers in both cases.
 */
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter.Native;

/// <summary>
/// Lighter transaction signer backed by lighter-go.
/// </summary>
public sealed class LighterTransactionSigner
{
    /// <summary>
    /// Chain id sent to the native client when the constructor's caller omits chainId.
    /// </summary>
    public const int DefaultChainId = 304;

    /// <summary>
    /// Lock object that serializes token creation and all signing calls on this instance, so only
    /// one of those native calls per instance runs at a time.
    /// </summary>
    readonly object gate = new();
    readonly int apiKeyIndex;
    readonly long accountIndex;
    /// <summary>
    /// Set only at the end of the constructor, after the native client reports no error;
    /// EnsureInitialized checks it before token creation and each signing call.
    /// </summary>
    bool initialized;

    public int ApiKeyIndex => apiKeyIndex;

    public long AccountIndex => accountIndex;

    public LighterTransactionSigner(
        string url,
        string privateKey,
        long accountIndex,
        int apiKeyIndex,
        int chainId = DefaultChainId)
    {
        // Both checks run before any native call, so an empty or whitespace URL or key fails with
        // ArgumentException rather than a native error string.
        if (string.IsNullOrWhiteSpace(url))
            throw new ArgumentException("Lighter signer URL is required.", nameof(url));

        if (string.IsNullOrWhiteSpace(privateKey))
            throw new ArgumentException("Lighter private key is required.", nameof(privateKey));

        // The indices are stored because the native client is keyed by this pair, and every later
        // call passes them again.
        this.apiKeyIndex = apiKeyIndex;
        this.accountIndex = accountIndex;
        // The native call returns a pointer to an error message, or zero on success; PtrToString
        // maps zero to null.
        var ptr = NativeMethods.CreateClient(url, privateKey, chainId, apiKeyIndex, accountIndex);

        try
        {
            // The message is copied into a managed string before the finally block frees the
            // native buffer, so the exception text survives the free.
            var error = NativeMethods.PtrToString(ptr);

            if (error is not null)
                throw new LighterSignerException($"Failed to initialize Lighter signer client: {error}");
        }
        finally
        {
            if (ptr != IntPtr.Zero)
                NativeMethods.Free(ptr);
        }

        initialized = true;
    }

    /// <summary>
    /// Asks the native library whether a client is still registered for this
    /// apiKeyIndex/accountIndex pair, using the same error-pointer rule as the constructor; unlike
    /// the signing methods it neither takes the lock nor checks initialized.
    /// </summary>
    public void EnsureClientLoaded()
    {
        var ptr = NativeMethods.CheckClient(apiKeyIndex, accountIndex);

        try
        {
            var error = NativeMethods.PtrToString(ptr);

            if (error is not null)
                throw new LighterSignerException($"Failed to reload Lighter signer client: {error}");
        }
        finally
        {
            if (ptr != IntPtr.Zero)
                NativeMethods.Free(ptr);
        }
    }

    /// <summary>
    /// Static because key generation needs no registered client. The result carries three native
    /// pointers, and the finally block frees each non-zero one whether the method returns or
    /// throws.
    /// </summary>
    public static GeneratedLighterApiKey GenerateApiKey()
    {
        var result = NativeMethods.GenerateApiKey();

        try
        {
            // The error pointer is checked first, so a reported error wins even if key pointers
            // were also returned.
            var error = NativeMethods.PtrToString(result.Error);

            if (error is not null)
                throw new LighterSignerException($"Failed to generate Lighter API key pair: {error}");

            var privateKey = NativeMethods.PtrToString(result.PrivateKey);

            if (privateKey is null)
                throw new LighterSignerException("Failed to generate Lighter API key pair: Go returned a null private key pointer.");

            // A zero pointer for either key is treated as a failure, so the method never returns a
            // record with a null key.
            var publicKey = NativeMethods.PtrToString(result.PublicKey) ?? throw new LighterSignerException("Failed to generate Lighter API key pair: Go returned a null public key pointer.");

            return new GeneratedLighterApiKey(privateKey, publicKey);
        }
        finally
        {
            if (result.PrivateKey != IntPtr.Zero)
                NativeMethods.Free(result.PrivateKey);

            if (result.PublicKey != IntPtr.Zero)
                NativeMethods.Free(result.PublicKey);

            if (result.Error != IntPtr.Zero)
                NativeMethods.Free(result.Error);
        }
    }

    /// <summary>
    /// Builds an auth token valid until the given Unix time in seconds, for this account and key
    /// slot.
    /// </summary>
    public string CreateAuthToken(long deadlineUnixSeconds)
    {
        EnsureInitialized();

        lock (gate)
        {
            var result = NativeMethods.CreateAuthToken(deadlineUnixSeconds, apiKeyIndex, accountIndex);

            try
            {
                var error = NativeMethods.PtrToString(result.Error);

                if (error is not null)
                    throw new LighterSignerException($"Failed to create Lighter auth token: {error}");

                // The token is copied into a managed string here, and the finally block then frees
                // both native buffers; a zero token pointer with no error is still reported as a
                // failure.
                return NativeMethods.PtrToString(result.Token) ?? throw new LighterSignerException("Failed to create Lighter auth token: Go returned a null token pointer.");
            }
            finally
            {
                if (result.Token != IntPtr.Zero)
                    NativeMethods.Free(result.Token);

                if (result.Error != IntPtr.Zero)
                    NativeMethods.Free(result.Error);
            }
        }
    }

    /// <summary>
    /// Prices and amounts are passed through as raw integers exactly as given; no scaling happens
    /// here.
    /// </summary>
    public SignedLighterTx SignCreateOrder(
        int marketIndex,
        long clientOrderIndex,
        long baseAmount,
        int price,
        bool isAsk,
        LighterOrderType type,
        LighterTimeInForce timeInForce,
        bool reduceOnly,
        int triggerPrice,
        long orderExpiry,
        long? nonce = null,
        long integratorAccountIndex = 0,
        int integratorTakerFee = 0,
        int integratorMakerFee = 0)
    {
        EnsureInitialized();

        lock (gate)
        {
            // Booleans become 1/0 and enums are cast to their int values. An absent nonce sends
            // the nil flag 1 with -1 as the value, while nonce 42 sends flag 0 with 42; every
            // signing method below uses the same mapping.
            var result = NativeMethods.SignCreateOrder(
                marketIndex,
                clientOrderIndex,
                baseAmount,
                price,
                isAsk ? 1 : 0,
                (int)type,
                (int)timeInForce,
                reduceOnly ? 1 : 0,
                triggerPrice,
                orderExpiry,
                integratorAccountIndex,
                integratorTakerFee,
                integratorMakerFee,
                nonce.HasValue ? (byte)0 : (byte)1,
                nonce ?? -1,
                apiKeyIndex,
                accountIndex);

            // ToSignedTx takes over the struct's native pointers and frees them, so result must
            // not be read after this call.
            return ToSignedTx(result);
        }
    }

    /// <summary>
    /// Signs the cancellation of one order, identified by its market and order index.
    /// </summary>
    public SignedLighterTx SignCancelOrder(
        int marketIndex,
        long orderIndex,
        long? nonce = null)
    {
        EnsureInitialized();

        lock (gate)
        {
            var result = NativeMethods.SignCancelOrder(
                marketIndex,
                orderIndex,
                nonce.HasValue ? (byte)0 : (byte)1,
                nonce ?? -1,
                apiKeyIndex,
                accountIndex);

            return ToSignedTx(result);
        }
    }

    /// <summary>
    /// The time-in-force enum is sent as its int value, and time is passed unchanged.
    /// </summary>
    public SignedLighterTx SignCancelAllOrders(
        LighterCancelAllOrdersTimeInForce timeInForce,
        long time,
        long? nonce = null)
    {
        EnsureInitialized();

        lock (gate)
        {
            var result = NativeMethods.SignCancelAllOrders(
                (int)timeInForce,
                time,
                nonce.HasValue ? (byte)0 : (byte)1,
                nonce ?? -1,
                apiKeyIndex,
                accountIndex);

            return ToSignedTx(result);
        }
    }

    /// <summary>
    /// Unlike SignCreateOrder, price and trigger price are long here, matching the native
    /// SignModifyOrder signature.
    /// </summary>
    public SignedLighterTx SignModifyOrder(
        int marketIndex,
        long index,
        long baseAmount,
        long price,
        long triggerPrice,
        long? nonce = null,
        long integratorAccountIndex = 0,
        int integratorTakerFee = 0,
        int integratorMakerFee = 0)
    {
        EnsureInitialized();

        lock (gate)
        {
            var result = NativeMethods.SignModifyOrder(
                marketIndex,
                index,
                baseAmount,
                price,
                triggerPrice,
                integratorAccountIndex,
                integratorTakerFee,
                integratorMakerFee,
                nonce.HasValue ? (byte)0 : (byte)1,
                nonce ?? -1,
                apiKeyIndex,
                accountIndex);

            return ToSignedTx(result);
        }
    }

    /// <summary>
    /// initialMarginFraction is sent unchanged, and the margin mode enum is sent as its int value.
    /// </summary>
    public SignedLighterTx SignUpdateLeverage(
        int marketIndex,
        int initialMarginFraction,
        LighterMarginMode marginMode,
        long? nonce = null)
    {
        EnsureInitialized();

        lock (gate)
        {
            var result = NativeMethods.SignUpdateLeverage(
                marketIndex,
                initialMarginFraction,
                (int)marginMode,
                nonce.HasValue ? (byte)0 : (byte)1,
                nonce ?? -1,
                apiKeyIndex,
                accountIndex);

            return ToSignedTx(result);
        }
    }

    /// <summary>
    /// usdcAmount is sent unchanged, and the direction enum is sent as its int value.
    /// </summary>
    public SignedLighterTx SignUpdateMargin(
        int marketIndex,
        long usdcAmount,
        LighterUpdateMarginDirection direction,
        long? nonce = null)
    {
        EnsureInitialized();

        lock (gate)
        {
            var result = NativeMethods.SignUpdateMargin(
                marketIndex,
                usdcAmount,
                (int)direction,
                nonce.HasValue ? (byte)0 : (byte)1,
                nonce ?? -1,
                apiKeyIndex,
                accountIndex);

            return ToSignedTx(result);
        }
    }

    /// <summary>
    /// amount is a ulong to match the native unsigned parameter, so a negative amount cannot be
    /// passed.
    /// </summary>
    public SignedLighterTx SignWithdraw(
        int assetIndex,
        int routeType,
        ulong amount,
        long? nonce = null)
    {
        EnsureInitialized();

        lock (gate)
        {
            var result = NativeMethods.SignWithdraw(
                assetIndex,
                routeType,
                amount,
                nonce.HasValue ? (byte)0 : (byte)1,
                nonce ?? -1,
                apiKeyIndex,
                accountIndex);

            return ToSignedTx(result);
        }
    }

    /// <summary>
    /// newPubKey is marshaled to the native side as a UTF-8 string.
    /// </summary>
    public SignedLighterTx SignChangePubKey(
        string newPubKey,
        long? nonce = null)
    {
        EnsureInitialized();

        lock (gate)
        {
            var result = NativeMethods.SignChangePubKey(
                newPubKey,
                nonce.HasValue ? (byte)0 : (byte)1,
                nonce ?? -1,
                apiKeyIndex,
                accountIndex);

            return ToSignedTx(result);
        }
    }

    public SignedLighterTx SignTransfer(
        long toAccountIndex,
        short assetIndex,
        byte fromRouteType,
        byte toRouteType,
        long amount,
        long usdcFee,
        string memo,
        long? nonce = null)
    {
        EnsureInitialized();

        lock (gate)
        {
            // A null memo is replaced with an empty string before marshaling, so the native side
            // always receives a string pointer.
            var result = NativeMethods.SignTransfer(
                toAccountIndex,
                assetIndex,
                fromRouteType,
                toRouteType,
                amount,
                usdcFee,
                memo ?? string.Empty,
                nonce.HasValue ? (byte)0 : (byte)1,
                nonce ?? -1,
                apiKeyIndex,
                accountIndex);

            return ToSignedTx(result);
        }
    }

    /// <summary>
    /// Guard called first by token creation and by every signing method.
    /// </summary>
    private void EnsureInitialized()
    {
        if (!initialized)
            throw new InvalidOperationException("Lighter signer must be initialized before signing.");
    }

    /// <summary>
    /// Shared conversion for every SignedTxResponse. It reads the error first, then copies the
    /// strings, turning a missing TxInfo, TxHash or MessageToSign into an empty string rather than
    /// null; TxType is a plain byte and needs no freeing.
    /// </summary>
    private static SignedLighterTx ToSignedTx(
        NativeMethods.SignedTxResponse result)
    {
        try
        {
            var error = NativeMethods.PtrToString(result.Error);

            if (error is not null)
                throw new LighterSignerException($"Lighter signing failed: {error}");

            return new SignedLighterTx(
                result.TxType,
                NativeMethods.PtrToString(result.TxInfo) ?? string.Empty,
                NativeMethods.PtrToString(result.TxHash) ?? string.Empty,
                NativeMethods.PtrToString(result.MessageToSign) ?? string.Empty);
        }
        finally
        {
            // Each pointer is freed separately and only when non-zero, on success and on failure
            // alike.
            if (result.TxInfo != IntPtr.Zero)
                NativeMethods.Free(result.TxInfo);

            if (result.TxHash != IntPtr.Zero)
                NativeMethods.Free(result.TxHash);

            if (result.MessageToSign != IntPtr.Zero)
                NativeMethods.Free(result.MessageToSign);

            if (result.Error != IntPtr.Zero)
                NativeMethods.Free(result.Error);
        }
    }
}
