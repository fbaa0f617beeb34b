/*
 * Validates a user's exchange API credentials before they are used. It either sends one cheap
 * signed request to the target exchange or, for Lighter, checks the credential format locally.
 * CheckApiKeyValidity is the only public entry point. It rejects an empty key or secret, then
 * dispatches on exchange type and environment to one private per-exchange check. Each remote check
 * builds a client from the same configuration model and hands it to Retry.Until with a shared
 * attempt budget, a per-attempt timeout and a permanent-failure predicate. The result is reduced
 * to a (valid, error) pair.
 */
using System.Globalization;
using Binance.Net.Interfaces.Clients.SpotApi;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Errors;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;
using JalbeDex.ApplicationCore.Retry;
using JalbeDex.DataAccessLayer.Factories;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.TigerX;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common;

public class ExchangeApiKeyService
{
    /// <summary>
    /// Attempt budget for every remote check except HyperLiquid. With the 5-second per-attempt
    /// timeout, 15 attempts allow up to 75 seconds of request time, not counting any waits
    /// Retry.Until adds between attempts.
    /// </summary>
    private const int UserFacingSmokeTestMaxAttempts = 15;
    /// <summary>
    /// HyperLiquid gets a smaller budget of 5 attempts, up to 25 seconds of request time at 5
    /// seconds each.
    /// </summary>
    private const int HyperLiquidSmokeTestMaxAttempts = 5;
    /// <summary>
    /// Passed as perAttemptTimeout to every Retry.Until call in this class, so each individual
    /// request is bounded separately from the total budget.
    /// </summary>
    private static readonly TimeSpan SmokeTestAttemptTimeout = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Symbol and order id used by the HyperLiquid probe cancel. The signed cancel of order 1 on
    /// this symbol is expected to match no real order.
    /// </summary>
    private const string HyperliquidReservedCancelSymbol = "BTC";
    private const long HyperliquidReservedCancelOrderId = 1;
    /// <summary>
    /// Message attached when a failed TigerX response is converted to an Error through ToError.
    /// </summary>
    private const string TigerXValidationFailedMessage = "TigerX API key validation failed";

    /// <summary>
    /// Source of the per-exchange clients, each built from the ApiKeyConfigurationModel under test.
    /// The Blofin check also writes the broker id back through it, so a successful Blofin
    /// validation changes state outside this class.
    /// </summary>
    private readonly ECC _eccService;
    /// <summary>
    /// Used only by the TigerX path, which builds its client through this factory instead of
    /// through _eccService.
    /// </summary>
    private readonly ExchangeClientFactory _exchangeClientFactory;
    private readonly ILogger<ExchangeApiKeyService> _logger;

    public ExchangeApiKeyService(
        ECC ecc,
        ExchangeClientFactory exchangeClientFactory,
        ILogger<ExchangeApiKeyService> logger)
    {
        _eccService = ecc;
        _exchangeClientFactory = exchangeClientFactory;
        _logger = logger;
    }

    /// <summary>
    /// Smoke-test an exchange API key by issuing a cheap signed read-only
    /// request against the target venue, through the shared
    /// <see cref="Retry.Until"/> helper.
    ///
    /// Permanent authentication failures stop the retries immediately. An
    /// unexpected exception is logged and surfaced as <c>false</c> + a
    /// <see cref="CryptoExchange.Net.Objects.WebError"/>.
    ///
    /// A client-side validation failure (empty key/secret) returns
    /// <c>(false, null)</c> so the caller can discriminate "the remote
    /// rejected the key" from "we can't even construct the request".
    /// </summary>
    public async Task<(bool IsValid, Error? Error)> CheckApiKeyValidity(ApiKeyConfigurationModel apiKeyConfigurationModel)
    {
        // IsNullOrEmpty lets whitespace-only values through. The HyperLiquid and Lighter checks
        // trim their inputs later, but the other exchanges receive whitespace-only credentials as
        // given.
        if (string.IsNullOrEmpty(apiKeyConfigurationModel.Key) || string.IsNullOrEmpty(apiKeyConfigurationModel.Secret))
        {
            // A null error here marks a local precondition failure, set apart from a remote
            // rejection. No client is built and no request is sent.
            return (false, null);
        }

        try
        {
            // The TigerX arm must stay above the plain Binance arm. Switch arms are tried in
            // order, so a Binance key in the TigerX environment would otherwise be validated
            // against Binance directly. Any exchange type without an arm throws
            // NotImplementedException inside the try, and the catch below turns that into (false,
            // WebError).
            return apiKeyConfigurationModel.ExchangeType switch
            {
                CommonExchangeType.Binance when apiKeyConfigurationModel.Environment.Equals(ExchangeEnvironment.TigerX) => await CheckTigerXApiKeyValidity(apiKeyConfigurationModel),
                CommonExchangeType.Binance => await CheckBinanceApiKeyValidity(apiKeyConfigurationModel),
                CommonExchangeType.Bybit => await CheckBybitApiKeyValidity(apiKeyConfigurationModel),
                CommonExchangeType.OKX => await CheckOkxApiKeyValidity(apiKeyConfigurationModel),
                CommonExchangeType.Kucoin => await CheckKucoinApiKeyValidity(apiKeyConfigurationModel),
                CommonExchangeType.Aster => await CheckAsterApiKeyValidity(apiKeyConfigurationModel),
                CommonExchangeType.Gate => await CheckGateApiKeyValidity(apiKeyConfigurationModel),
                CommonExchangeType.Bitget => await CheckBitgetApiKeyValidity(apiKeyConfigurationModel),
                CommonExchangeType.Mexc => await CheckMexcApiKeyValidity(apiKeyConfigurationModel),
                CommonExchangeType.Blofin => await CheckBlofinApiKeyValidity(apiKeyConfigurationModel),
                CommonExchangeType.HyperLiquid => await CheckHyperliquidApiKeyValidity(apiKeyConfigurationModel),
                CommonExchangeType.Lighter => await CheckLighterApiKeyValidity(apiKeyConfigurationModel),
                _ => throw new NotImplementedException()
            };
        }
        catch (Exception ex)
        {
            // Catches exceptions that escape a per-exchange check, including the
            // NotImplementedException for unmapped types. It always reports the key as invalid
            // with a WebError that wraps the exception.
            _logger.LogError(ex, "Exchange API key validation smoke-test failed");
            return (false, new WebError("Exchange API key validation smoke-test failed", ex));
        }
    }

    /// <summary>
    /// BloFin returns a per-key referral code in the ApiKey response. Once
    /// validation succeeds it is applied as the broker id for the exchange.
    /// </summary>
    private async Task<(bool IsValid, Error? Error)> CheckBlofinApiKeyValidity(ApiKeyConfigurationModel apiKeyConfigurationModel)
    {
        // The label includes the environment's DisplayName, so retries for the same exchange in
        // different environments carry distinct labels.
        var retryKey = $"blofin:validate-api-key:{apiKeyConfigurationModel.Environment.DisplayName}";
        var result = await Retry.Until(
            acquire: () => _eccService.Blofin(apiKeyConfigurationModel).Rest,
            op: (c, ct) => c.AccountApi.GetApiKeyInfoAsync(ct),
            label: retryKey,
            maxAttempts: UserFacingSmokeTestMaxAttempts,
            perAttemptTimeout: SmokeTestAttemptTimeout,
            onFailure: (msg, ex) =>
            {
                // Permanent failure path: do not retry but log so operators can diagnose why validation failed.
                if (ex is not null)
                    _logger.LogError(ex, "Permanent blofin validation failure: {Detail}", msg);
                else
                    _logger.LogInformation("Permanent blofin validation failure: {Detail}", msg);
            },
            until: r => r.Success,
            describe: r => r.Error?.ToString(),
            permanentFailure: r => Retry.IsPermanentAuthError(r.Error)).ConfigureAwait(false);

        // The property pattern { Length: > 0 } matches only a non-null, non-empty referral code. A
        // failed call, missing data, or an empty code leaves the broker id unchanged.
        if (result.Success && result.Data?.ReferralCode is { Length: > 0 } referralCode)
            _eccService.SetBlofinBrokerId(referralCode);

        return (result.Success, result.Error);
    }

    /// <summary>
    /// HyperLiquid has no dedicated "account info" endpoint — cancelling a
    /// reserved order id (1, matching no order) is a signed no-op that still
    /// exercises signature validation. Responses saying the order was never
    /// placed or was not found mean the signature was accepted.
    /// </summary>
    private async Task<(bool IsValid, Error? Error)> CheckHyperliquidApiKeyValidity(ApiKeyConfigurationModel apiKeyConfigurationModel)
    {
        // HyperLiquid wallet private keys are secp256k1 scalars serialized as
        // 32-byte hex, i.e. exactly 64 hex chars (optionally 0x-prefixed), and
        // the wallet address is 40 hex chars. Fail fast here so the caller
        // surfaces a clean validation error instead of a retry backoff.
        var normalizedKey = (apiKeyConfigurationModel.Key?.Trim() ?? string.Empty);
        // The key is trimmed before this check, so " 0xabc…" is handled. The prefix test ignores
        // case, so "0X" is stripped as well. Without a prefix the value is used as is.
        if (normalizedKey.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            normalizedKey = normalizedKey[2..];
        // The wallet address must be exactly 40 hex digits after the prefix is removed. For
        // example, a 42-character "0x…" string passes once stripped to 40, while a 41-digit
        // address fails here before any request is made.
        if (normalizedKey.Length != 40 || !normalizedKey.All(Uri.IsHexDigit))
            return (false, Detail("HyperLiquid wallet address must be 0x-prefixed 40 hex chars"));

        // The private key follows the same normalisation as the address: trim, then drop an
        // optional 0x or 0X prefix.
        var normalizedSecret = (apiKeyConfigurationModel.Secret?.Trim() ?? string.Empty);
        if (normalizedSecret.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            normalizedSecret = normalizedSecret[2..];
        // The private key must be exactly 64 hex digits. Either format failure returns an error
        // built by Detail, so the caller gets a non-null error without any retry or network
        // traffic.
        if (normalizedSecret.Length != 64 || !normalizedSecret.All(Uri.IsHexDigit))
            return (false, Detail("HyperLiquid private key must be 0x-prefixed 64 hex chars"));

        // The client is built from the configuration for each attempt through acquire. The op
        // cancels the reserved order on the reserved symbol.
        var retryKey = $"hyperliquid:validate-api-key:{apiKeyConfigurationModel.Environment.DisplayName}";
        var result = await Retry.Until(
            acquire: () => _eccService.HyperLiquid(apiKeyConfigurationModel).Rest,
            op: (c, ct) => c.FuturesApi.Trading.CancelOrderAsync(HyperliquidReservedCancelSymbol, HyperliquidReservedCancelOrderId, ct: ct),
            label: retryKey,
            maxAttempts: HyperLiquidSmokeTestMaxAttempts,
            perAttemptTimeout: SmokeTestAttemptTimeout,
            onFailure: (msg, ex) =>
            {
                // Same logging split as the other checks. A permanent failure with an exception is
                // logged as an error, and one without an exception is logged as information.
                if (ex is not null)
                    _logger.LogError(ex, "Permanent hyperliquid validation failure: {Detail}", msg);
                else
                    _logger.LogInformation("Permanent hyperliquid validation failure: {Detail}", msg);
            },
            until: r => r.Success || IsHyperLiquidSpuriousError(r.Error),
            describe: r => r.Error?.ToString(),
            permanentFailure: r => IsHyperLiquidPermanentError(r.Error) || Retry.IsPermanentAuthError(r.Error)).ConfigureAwait(false);

        // A spurious "order not found" or "never placed" response also stops the loop through the
        // until predicate. Here it is rewritten to (true, null), because reaching that response
        // means the signed request was accepted. Any other outcome is passed through unchanged.
        return IsHyperLiquidSpuriousError(result.Error)
            ? (true, null)
            : (result.Success, result.Error);
    }

    /// <summary>
    /// Builds the error returned for a malformed HyperLiquid address or private key. Status 0 and
    /// the Unauthorized error type apply because no server was contacted. ErrorDescription marks it
    /// as a format failure, and Message carries the specific rule that was broken.
    /// </summary>
    private static Error Detail(string message)
    {
        return new ServerError(0, new ErrorInfo(ErrorType.Unauthorized, false, string.Empty, Array.Empty<string>()), null)
        {
            Message = message,
            ErrorDescription = "HyperLiquid credential format check failed"
        };
    }

    /// <summary>
    /// Marks HyperLiquid responses about a missing wallet as permanent. Retry.Until is then told to
    /// stop early, in addition to the generic permanent-auth check.
    /// </summary>
    private static bool IsHyperLiquidPermanentError(Error? error)
    {
        if (error is null)
            return false;

        // Falls back from Message to ToString() to the empty string, then lowercases with the
        // invariant culture so the substring tests ignore case. A null error was already treated
        // as not permanent.
        var message = (error.Message ?? error.ToString() ?? string.Empty).ToLowerInvariant();
        // Both parts are required. "Wallet does not exist" matches, while "User not found" does
        // not, because it lacks "wallet".
        return message.Contains("wallet") && (message.Contains("does not exist") || message.Contains("not found"));
    }

    /// <summary>
    /// Recognises the responses the probe cancel is expected to produce when the signature is
    /// valid. A null error is not spurious, so a plain success is decided by r.Success instead.
    /// </summary>
    private static bool IsHyperLiquidSpuriousError(Error? error)
    {
        if (error is null)
            return false;

        var message = (error.Message ?? error.ToString() ?? string.Empty).ToLowerInvariant();
        // && binds tighter than ||. So "never placed" matches on its own, while any other message
        // must contain "order" together with "not found", "does not exist" or "unknown". For
        // example, "Order was never placed" and "order 1 unknown" match, but "not found" alone
        // does not.
        return message.Contains("never placed")
            || message.Contains("order") && (message.Contains("not found") || message.Contains("does not exist") || message.Contains("unknown"));
    }

    /// <summary>
    /// Counterpart of Detail for Lighter format failures. It differs only in ErrorDescription.
    /// </summary>
    private static Error LighterDetail(string message)
    {
        return new ServerError(0, new ErrorInfo(ErrorType.Unauthorized, false, string.Empty, Array.Empty<string>()), null)
        {
            Message = message,
            ErrorDescription = "Lighter credential format check failed"
        };
    }

    /// <summary>
    /// Lighter credentials are only checked for their format locally: the key
    /// is "accountIndex:apiKeyIndex" and the private key is 80 hex chars
    /// (optionally 0x-prefixed). No request is sent.
    /// </summary>
    private Task<(bool IsValid, Error? Error)> CheckLighterApiKeyValidity(ApiKeyConfigurationModel apiKeyConfigurationModel)
    {
        // Split with a limit of 2 keeps any further colons in the second part. "12:3:4" yields
        // "12" and "3:4", which then fails the byte parse. A key with no colon yields one part.
        var keyParts = (apiKeyConfigurationModel.Key?.Trim() ?? string.Empty).Split(':', 2, StringSplitOptions.None);
        // The account index must parse as a long, and the API key index as a byte, so values 0 to
        // 255 pass. "12:3" is accepted and "12:300" is rejected. NumberStyles.Integer allows
        // surrounding whitespace and a leading sign on each part.
        if (keyParts.Length != 2
            || !long.TryParse(keyParts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out _)
            || !byte.TryParse(keyParts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
            return Task.FromResult<(bool IsValid, Error? Error)>((false, LighterDetail("Lighter API key must be accountIndex:apiKeyIndex")));

        // The secret is trimmed, then has an optional 0x or 0X prefix removed, the same way as in
        // the HyperLiquid check.
        var normalizedSecret = apiKeyConfigurationModel.Secret?.Trim() ?? string.Empty;
        if (normalizedSecret.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            normalizedSecret = normalizedSecret[2..];
        // The secret must be exactly 80 hex digits after normalisation. A 79- or 81-digit value
        // fails here with the Lighter format error.
        if (normalizedSecret.Length != 80 || !normalizedSecret.All(Uri.IsHexDigit))
            return Task.FromResult<(bool IsValid, Error? Error)>((false, LighterDetail("Lighter private key must be 80 hex chars")));

        // The method is not async and never awaits, so a well-formed Lighter credential is
        // reported valid without any contact with the exchange.
        return Task.FromResult<(bool IsValid, Error? Error)>((true, null));
    }

    /// <summary>
    /// Validates through the TigerX portfolio assets endpoint, requesting a
    /// single page of one item for the key's exchange type.
    /// </summary>
    private async Task<(bool IsValid, Error? Error)> CheckTigerXApiKeyValidity(ApiKeyConfigurationModel apiKeyConfigurationModel)
    {
        // TigerX clients come from _exchangeClientFactory rather than _eccService. The request
        // asks for page 1 with page size 1, keeping the signed call as small as possible while
        // still filtering by the key's exchange type.
        var retryKey = $"tigerx:validate-api-key:{apiKeyConfigurationModel.Environment.DisplayName}";
        var result = await Retry.Until(
            acquire: () => _exchangeClientFactory.CreateTigerXApiToValidate(apiKeyConfigurationModel),
            op: (c, ct) => c.GetPortfolioAssetsAsync(new PortfolioAssetsRequest
            {
                ExchangeType = apiKeyConfigurationModel.ExchangeType,
                PageNum = 1,
                PageSize = 1
            }, ct),
            label: retryKey,
            maxAttempts: UserFacingSmokeTestMaxAttempts,
            perAttemptTimeout: SmokeTestAttemptTimeout,
            onFailure: (msg, ex) =>
            {
                if (ex is not null)
                    _logger.LogError(ex, "Permanent tigerx validation failure: {Detail}", msg);
                else
                    _logger.LogInformation("Permanent tigerx validation failure: {Detail}", msg);
            },
            until: r => r.Success,
            describe: r => r.Message,
            permanentFailure: r => Retry.IsPermanentAuthError(r.Message)).ConfigureAwait(false);

        // TigerX responses expose Success and Message instead of an Error. So describe and
        // permanentFailure use Message, and a failure is converted through ToError with
        // TigerXValidationFailedMessage. Success always maps to a null error.
        return result.Success ? (true, null) : (false, result.ToError(TigerXValidationFailedMessage));
    }

    private async Task<(bool IsValid, Error? Error)> CheckBinanceApiKeyValidity(ApiKeyConfigurationModel apiKeyConfigurationModel)
    {
        // Spot account summary: cheapest signed call producing a validity signal
        // against Binance.
        var retryKey = $"binance:validate-api-key:{apiKeyConfigurationModel.Environment.DisplayName}";
        // The retry loop stops on the first successful response. A failure matched by
        // Retry.IsPermanentAuthError ends it early, and otherwise it runs until the 15-attempt
        // budget is used.
        var result = await Retry.Until(
            acquire: () => _eccService.Binance(apiKeyConfigurationModel).Rest,
            op: (c, ct) => c.SpotApi.Account.GetAccountInfoAsync(ct: ct),
            label: retryKey,
            maxAttempts: UserFacingSmokeTestMaxAttempts,
            perAttemptTimeout: SmokeTestAttemptTimeout,
            onFailure: (msg, ex) =>
            {
                // Permanent failure path: do not retry but log so operators can diagnose why validation failed.
                if (ex is not null)
                    _logger.LogError(ex, "Permanent binance validation failure: {Detail}", msg);
                else
                    _logger.LogInformation("Permanent binance validation failure: {Detail}", msg);
            },
            until: r => r.Success,
            describe: r => r.Error?.ToString(),
            permanentFailure: r => Retry.IsPermanentAuthError(r.Error)).ConfigureAwait(false);

        // Success and error come straight from the last result returned by Retry.Until, so a
        // successful call normally carries a null error.
        return (result.Success, result.Error);
    }

    private async Task<(bool IsValid, Error? Error)> CheckBybitApiKeyValidity(ApiKeyConfigurationModel apiKeyConfigurationModel)
    {
        var retryKey = $"bybit:validate-api-key:{apiKeyConfigurationModel.Environment.DisplayName}";
        // Bybit uses its API-key info endpoint, with the same budget, timeout and permanent-auth
        // rule as the other exchanges.
        var result = await Retry.Until(
            acquire: () => _eccService.Bybit(apiKeyConfigurationModel).Rest,
            op: (c, ct) => c.V5Api.Account.GetApiKeyInfoAsync(ct),
            label: retryKey,
            maxAttempts: UserFacingSmokeTestMaxAttempts,
            perAttemptTimeout: SmokeTestAttemptTimeout,
            onFailure: (msg, ex) =>
            {
                if (ex is not null)
                    _logger.LogError(ex, "Permanent bybit validation failure: {Detail}", msg);
                else
                    _logger.LogInformation("Permanent bybit validation failure: {Detail}", msg);
            },
            until: r => r.Success,
            describe: r => r.Error?.ToString(),
            permanentFailure: r => Retry.IsPermanentAuthError(r.Error)).ConfigureAwait(false);

        return (result.Success, result.Error);
    }

    private async Task<(bool IsValid, Error? Error)> CheckOkxApiKeyValidity(ApiKeyConfigurationModel apiKeyConfigurationModel)
    {
        var retryKey = $"okx:validate-api-key:{apiKeyConfigurationModel.Environment.DisplayName}";
        // OKX is validated through the account configuration request of its unified API.
        var result = await Retry.Until(
            acquire: () => _eccService.OKX(apiKeyConfigurationModel).Rest,
            op: (c, ct) => c.UnifiedApi.Account.GetAccountConfigurationAsync(ct),
            label: retryKey,
            maxAttempts: UserFacingSmokeTestMaxAttempts,
            perAttemptTimeout: SmokeTestAttemptTimeout,
            onFailure: (msg, ex) =>
            {
                if (ex is not null)
                    _logger.LogError(ex, "Permanent okx validation failure: {Detail}", msg);
                else
                    _logger.LogInformation("Permanent okx validation failure: {Detail}", msg);
            },
            until: r => r.Success,
            describe: r => r.Error?.ToString(),
            permanentFailure: r => Retry.IsPermanentAuthError(r.Error)).ConfigureAwait(false);

        return (result.Success, result.Error);
    }

    private async Task<(bool IsValid, Error? Error)> CheckKucoinApiKeyValidity(ApiKeyConfigurationModel apiKeyConfigurationModel)
    {
        var retryKey = $"kucoin:validate-api-key:{apiKeyConfigurationModel.Environment.DisplayName}";
        // KuCoin uses the spot API-key info request. The outcome is returned unchanged, like Bybit
        // and Binance.
        var result = await Retry.Until(
            acquire: () => _eccService.Kucoin(apiKeyConfigurationModel).Rest,
            op: (c, ct) => c.SpotApi.Account.GetApiKeyInfoAsync(ct),
            label: retryKey,
            maxAttempts: UserFacingSmokeTestMaxAttempts,
            perAttemptTimeout: SmokeTestAttemptTimeout,
            onFailure: (msg, ex) =>
            {
                if (ex is not null)
                    _logger.LogError(ex, "Permanent kucoin validation failure: {Detail}", msg);
                else
                    _logger.LogInformation("Permanent kucoin validation failure: {Detail}", msg);
            },
            until: r => r.Success,
            describe: r => r.Error?.ToString(),
            permanentFailure: r => Retry.IsPermanentAuthError(r.Error)).ConfigureAwait(false);

        return (result.Success, result.Error);
    }

    private async Task<(bool IsValid, Error? Error)> CheckGateApiKeyValidity(ApiKeyConfigurationModel apiKeyConfigurationModel)
    {
        var retryKey = $"gate:validate-api-key:{apiKeyConfigurationModel.Environment.DisplayName}";
        // Gate is probed through the spot account info request.
        var result = await Retry.Until(
            acquire: () => _eccService.Gate(apiKeyConfigurationModel).Rest,
            op: (c, ct) => c.SpotApi.Account.GetAccountInfoAsync(ct),
            label: retryKey,
            maxAttempts: UserFacingSmokeTestMaxAttempts,
            perAttemptTimeout: SmokeTestAttemptTimeout,
            onFailure: (msg, ex) =>
            {
                if (ex is not null)
                    _logger.LogError(ex, "Permanent gate validation failure: {Detail}", msg);
                else
                    _logger.LogInformation("Permanent gate validation failure: {Detail}", msg);
            },
            until: r => r.Success,
            describe: r => r.Error?.ToString(),
            permanentFailure: r => Retry.IsPermanentAuthError(r.Error)).ConfigureAwait(false);

        return (result.Success, result.Error);
    }

    private async Task<(bool IsValid, Error? Error)> CheckBitgetApiKeyValidity(ApiKeyConfigurationModel apiKeyConfigurationModel)
    {
        var retryKey = $"bitget:validate-api-key:{apiKeyConfigurationModel.Environment.DisplayName}";
        // Bitget uses the version 2 spot API's account info request.
        var result = await Retry.Until(
            acquire: () => _eccService.Bitget(apiKeyConfigurationModel).Rest,
            op: (c, ct) => c.SpotApiV2.Account.GetAccountInfoAsync(ct),
            label: retryKey,
            maxAttempts: UserFacingSmokeTestMaxAttempts,
            perAttemptTimeout: SmokeTestAttemptTimeout,
            onFailure: (msg, ex) =>
            {
                if (ex is not null)
                    _logger.LogError(ex, "Permanent bitget validation failure: {Detail}", msg);
                else
                    _logger.LogInformation("Permanent bitget validation failure: {Detail}", msg);
            },
            until: r => r.Success,
            describe: r => r.Error?.ToString(),
            permanentFailure: r => Retry.IsPermanentAuthError(r.Error)).ConfigureAwait(false);

        return (result.Success, result.Error);
    }

    private async Task<(bool IsValid, Error? Error)> CheckMexcApiKeyValidity(ApiKeyConfigurationModel apiKeyConfigurationModel)
    {
        var retryKey = $"mexc:validate-api-key:{apiKeyConfigurationModel.Environment.DisplayName}";
        // MEXC is probed through the spot account info request, with the standard 15-attempt
        // budget.
        var result = await Retry.Until(
            acquire: () => _eccService.Mexc(apiKeyConfigurationModel).Rest,
            op: (c, ct) => c.SpotApi.Account.GetAccountInfoAsync(ct),
            label: retryKey,
            maxAttempts: UserFacingSmokeTestMaxAttempts,
            perAttemptTimeout: SmokeTestAttemptTimeout,
            onFailure: (msg, ex) =>
            {
                if (ex is not null)
                    _logger.LogError(ex, "Permanent mexc validation failure: {Detail}", msg);
                else
                    _logger.LogInformation("Permanent mexc validation failure: {Detail}", msg);
            },
            until: r => r.Success,
            describe: r => r.Error?.ToString(),
            permanentFailure: r => Retry.IsPermanentAuthError(r.Error)).ConfigureAwait(false);

        return (result.Success, result.Error);
    }

    private async Task<(bool IsValid, Error? Error)> CheckAsterApiKeyValidity(ApiKeyConfigurationModel apiKeyConfigurationModel)
    {
        // The retry label uses "asterdex" while the exchange type is Aster. Validation goes
        // through the futures account info request instead of a spot endpoint.
        var retryKey = $"asterdex:validate-api-key:{apiKeyConfigurationModel.Environment.DisplayName}";
        var result = await Retry.Until(
            acquire: () => _eccService.Aster(apiKeyConfigurationModel).Rest,
            op: (c, ct) => c.FuturesApi.Account.GetAccountInfoAsync(ct: ct),
            label: retryKey,
            maxAttempts: UserFacingSmokeTestMaxAttempts,
            perAttemptTimeout: SmokeTestAttemptTimeout,
            onFailure: (msg, ex) =>
            {
                if (ex is not null)
                    _logger.LogError(ex, "Permanent asterdex validation failure: {Detail}", msg);
                else
                    _logger.LogInformation("Permanent asterdex validation failure: {Detail}", msg);
            },
            until: r => r.Success,
            describe: r => r.Error?.ToString(),
            permanentFailure: r => Retry.IsPermanentAuthError(r.Error)).ConfigureAwait(false);

        return (result.Success, result.Error);
    }
}
