namespace JalbeDex.ApplicationCore.Primitives.Annotations;

// Marks a trade-ticks sub-service with the exchange it serves (UpbitTradeTicksSubService).
public static class AnnotationAttributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExchangeAttribute : Attribute
    {
        public string Name { get; set; } = string.Empty;
    }

    public static class ExchangeNames
    {
        public const string Upbit = nameof(Upbit);
    }
}
