/*
 * Declares P/Invoke entry points into the lighter_signer shared library and the structs it
 * exchanges by value. Strings the library returns arrive as raw UTF-8 pointers in native memory;
 * callers copy them with PtrToString and then release each one through the library's own Free
 * export. Every entry point uses the Cdecl convention, and string arguments are marshaled as
 * UTF-8. Functions tied to a client take apiKeyIndex and accountIndex as their last two arguments
 * to choose which registered client acts.
 */
using System.Runtime.InteropServices;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter.Native;

/// <summary>
/// Low-level P/Invoke bindings for lighter-go's lighter_signer shared library.
/// </summary>
internal static class NativeMethods
{
    /// <summary>
    /// A bare name, resolved by the runtime's native library probing, which also tries platform
    /// prefixes and extensions such as lib and .so.
    /// </summary>
    private const string LibraryName = "lighter_signer";

    /// <summary>
    /// Returns a struct by value, and all three pointers inside it are for the caller to free.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "GenerateAPIKey", CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiKeyResponse GenerateApiKey();

    /// <summary>
    /// Returns an error string pointer, or zero on success; the LPUTF8Str attributes override
    /// CharSet.Ansi for both strings.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "CreateClient", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    public static extern nint CreateClient(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string url,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string privateKey,
        int chainId,
        int apiKeyIndex,
        long accountIndex);

    [DllImport(LibraryName, EntryPoint = "CheckClient", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint CheckClient(int apiKeyIndex, long accountIndex);

    /// <summary>
    /// nonceIsNil and nonce together encode an optional nonce: LighterTransactionSigner sends 1
    /// with -1 when no nonce is given, and otherwise 0 with the value.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "SignChangePubKey", CallingConvention = CallingConvention.Cdecl)]
    public static extern SignedTxResponse SignChangePubKey(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pubKey,
        byte nonceIsNil,
        long nonce,
        int apiKeyIndex,
        long accountIndex);

    /// <summary>
    /// Arguments are mapped by position, so this order must match the native export; swapping two
    /// arguments of the same type, such as price and triggerPrice, would compile and sign the wrong
    /// values.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "SignCreateOrder", CallingConvention = CallingConvention.Cdecl)]
    public static extern SignedTxResponse SignCreateOrder(
        int marketIndex,
        long clientOrderIndex,
        long baseAmount,
        int price,
        int isAsk,
        int orderType,
        int timeInForce,
        int reduceOnly,
        int triggerPrice,
        long orderExpiry,
        long integratorAccountIndex,
        int integratorTakerFee,
        int integratorMakerFee,
        byte nonceIsNil,
        long nonce,
        int apiKeyIndex,
        long accountIndex);

    /// <summary>
    /// The orders array is only copied in ([In]), and ordersLen tells the native side how many
    /// elements to read, so it must not exceed orders.Length.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "SignCreateGroupedOrders", CallingConvention = CallingConvention.Cdecl)]
    public static extern SignedTxResponse SignCreateGroupedOrders(
        byte groupingType,
        [In] CreateOrderTxRequest[] orders,
        int ordersLen,
        long integratorAccountIndex,
        int integratorTakerFee,
        int integratorMakerFee,
        byte nonceIsNil,
        long nonce,
        int apiKeyIndex,
        long accountIndex);

    [DllImport(LibraryName, EntryPoint = "SignCancelOrder", CallingConvention = CallingConvention.Cdecl)]
    public static extern SignedTxResponse SignCancelOrder(
        int marketIndex,
        long index,
        byte nonceIsNil,
        long nonce,
        int apiKeyIndex,
        long accountIndex);

    /// <summary>
    /// amount is a ulong to match the native unsigned parameter.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "SignWithdraw", CallingConvention = CallingConvention.Cdecl)]
    public static extern SignedTxResponse SignWithdraw(
        int assetIndex,
        int routeType,
        ulong amount,
        byte nonceIsNil,
        long nonce,
        int apiKeyIndex,
        long accountIndex);

    /// <summary>
    /// Takes nothing beyond the nonce pair and the client selector.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "SignCreateSubAccount", CallingConvention = CallingConvention.Cdecl)]
    public static extern SignedTxResponse SignCreateSubAccount(byte nonceIsNil, long nonce, int apiKeyIndex, long accountIndex);

    [DllImport(LibraryName, EntryPoint = "SignCancelAllOrders", CallingConvention = CallingConvention.Cdecl)]
    public static extern SignedTxResponse SignCancelAllOrders(
        int timeInForce,
        long time,
        byte nonceIsNil,
        long nonce,
        int apiKeyIndex,
        long accountIndex);

    [DllImport(LibraryName, EntryPoint = "SignModifyOrder", CallingConvention = CallingConvention.Cdecl)]
    public static extern SignedTxResponse SignModifyOrder(
        int marketIndex,
        long index,
        long baseAmount,
        long price,
        long triggerPrice,
        long integratorAccountIndex,
        int integratorTakerFee,
        int integratorMakerFee,
        byte nonceIsNil,
        long nonce,
        int apiKeyIndex,
        long accountIndex);

    /// <summary>
    /// assetIndex is a short and the route types are bytes here, unlike the int parameters of
    /// SignWithdraw; these widths must match the export.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "SignTransfer", CallingConvention = CallingConvention.Cdecl)]
    public static extern SignedTxResponse SignTransfer(
        long toAccountIndex,
        short assetIndex,
        byte fromRouteType,
        byte toRouteType,
        long amount,
        long usdcFee,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string memo,
        byte nonceIsNil,
        long nonce,
        int apiKeyIndex,
        long accountIndex);

    [DllImport(LibraryName, EntryPoint = "SignUpdateLeverage", CallingConvention = CallingConvention.Cdecl)]
    public static extern SignedTxResponse SignUpdateLeverage(
        int marketIndex,
        int initialMarginFraction,
        int marginMode,
        byte nonceIsNil,
        long nonce,
        int apiKeyIndex,
        long accountIndex);

    [DllImport(LibraryName, EntryPoint = "SignUpdateMargin", CallingConvention = CallingConvention.Cdecl)]
    public static extern SignedTxResponse SignUpdateMargin(
        int marketIndex,
        long usdcAmount,
        int direction,
        byte nonceIsNil,
        long nonce,
        int apiKeyIndex,
        long accountIndex);

    /// <summary>
    /// The returned token and error pointers are both native allocations that the caller frees.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "CreateAuthToken", CallingConvention = CallingConvention.Cdecl)]
    public static extern AuthTokenResponse CreateAuthToken(long deadline, int apiKeyIndex, long accountIndex);

    /// <summary>
    /// Releases a pointer previously returned by this library; the wrappers call it only for
    /// non-zero pointers.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "Free", CallingConvention = CallingConvention.Cdecl)]
    public static extern void Free(nint ptr);

    /// <summary>
    /// Copies the UTF-8 bytes up to the terminating zero into a new managed string and leaves the
    /// native buffer in place, so the caller still has to free it.
    /// </summary>
    public static string? PtrToString(nint byteString) => byteString == IntPtr.Zero
        ? null
        : Marshal.PtrToStringUTF8(byteString);

    /// <summary>
    /// Copies and frees in one step; a zero pointer returns null without calling Free, and the
    /// pointer must not be used afterwards.
    /// </summary>
    public static string? PtrToStringAndFree(nint byteString)
    {
        if (byteString == IntPtr.Zero)
            return null;

        var value = Marshal.PtrToStringUTF8(byteString);
        Free(byteString);
        return value;
    }

    /// <summary>
    /// Native transaction result returned by Lighter Go signer.
    /// </summary>
    public struct SignedTxResponse
    {
        /// <summary>
        /// Uses the default sequential layout, so field order and types must match the native
        /// struct returned by value.
        /// </summary>
        public byte TxType;
        public nint TxInfo;
        public nint TxHash;
        public nint MessageToSign;
        /// <summary>
        /// When Error is non-zero, ToSignedTx throws without reading the other strings but still
        /// frees them.
        /// </summary>
        public nint Error;
    }

    /// <summary>
    /// Native auth-token result returned by Lighter Go signer.
    /// </summary>
    public struct AuthTokenResponse
    {
        public nint Token;
        public nint Error;
    }

    /// <summary>
    /// Native grouped-order parameter passed into Lighter Go signer.
    /// </summary>
    public struct CreateOrderTxRequest
    {
        /// <summary>
        /// These field widths (short index, uint prices, byte flags) differ from SignCreateOrder's
        /// int parameters, so whoever fills this struct must narrow the values.
        /// </summary>
        public short MarketIndex;
        public long ClientOrderIndex;
        public long BaseAmount;
        public uint Price;
        public byte IsAsk;
        public byte Type;
        public byte TimeInForce;
        public byte ReduceOnly;
        public uint TriggerPrice;
        public long OrderExpiry;
    }

    /// <summary>
    /// Native API-key generation result returned by Lighter Go signer.
    /// </summary>
    public struct ApiKeyResponse
    {
        /// <summary>
        /// GenerateApiKey frees each of these pointers that is non-zero.
        /// </summary>
        public nint PrivateKey;
        public nint PublicKey;
        public nint Error;
    }
}
