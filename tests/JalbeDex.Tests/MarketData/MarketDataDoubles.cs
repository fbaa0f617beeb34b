using System.Reflection;
using System.Runtime.CompilerServices;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeAvailability;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using Microsoft.Extensions.Logging.Abstractions;

namespace JalbeDex.Tests.MarketData;

/// <summary>An interface whose calls do nothing and answer the return type's default.</summary>
public class Inert<T> : DispatchProxy where T : class
{
    public static T Create() => DispatchProxy.Create<T, Inert<T>>();

    protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
        => targetMethod is { ReturnType: var t } && t.IsValueType && t != typeof(void) ? Activator.CreateInstance(t) : null;
}

/// <summary>
/// The services the market-data jobs stand on. AppConfiguration and ExchangeAvailabilityService fill their collections through the
/// WPF dispatcher, which does not load here, so they are made without their constructors and given only what the jobs read:
/// every exchange available, as a fresh configuration has it.
/// </summary>
internal static class MarketDataHost
{
    public static AppConfiguration Configuration() => (AppConfiguration)RuntimeHelpers.GetUninitializedObject(typeof(AppConfiguration));

    public static ECC Ecc() => new(NullLogger<ECC>.Instance, NullLoggerFactory.Instance);

    public static ExchangeAvailabilityService Availability(ECC ecc)
    {
        var availability = (ExchangeAvailabilityService)RuntimeHelpers.GetUninitializedObject(typeof(ExchangeAvailabilityService));
        Set(availability, "_ecc", ecc);
        Set(availability, "_handlingNotificationManager", Inert<IHandlingNotificationManager>.Create());
        Set(availability, nameof(ExchangeAvailabilityService.ExchangeAvailabilityModels),
            new EnhancedObservableCollection<ExchangeAvailabilityModel>(Enum.GetValues<CommonExchangeType>().Select(e => new ExchangeAvailabilityModel(e, true))));
        return availability;
    }

    /// <summary>ExchangeInfoService over the Binance and Bybit info sub-services, started as the program starts it.</summary>
    public static async Task<ExchangeInfoService> ExchangeInfoAsync(ECC? ecc = null)
    {
        ecc ??= Ecc();
        var availability = Availability(ecc);
        IExchangeInfoService[] subServices =
        [
            new BinanceInfoSubService(availability, ecc, NullLogger<BinanceInfoSubService>.Instance),
            new BybitInfoSubService(availability, ecc, NullLogger<BybitInfoSubService>.Instance),
        ];
        var service = new ExchangeInfoService(Configuration(), availability, subServices, NullLogger<ExchangeInfoService>.Instance);
        await service.Initialize();
        return service;
    }

    private static void Set(object target, string field, object value)
        => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!.SetValue(target, value);
}
