namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Preset
{
    /// <summary>
    /// Статические дефолты в ordrebook
    /// </summary>
    public static class OrderBookPresetDefaults
    {
        /// <summary>
        /// One shared instance serves every reader, so it must not be changed in place.
        /// </summary>
        public static readonly OrderBookPreset Instance = new();
    }
}
