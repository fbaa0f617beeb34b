namespace JalbeDex.ApplicationCore.Primitives.Models
{
    /// <summary>
    /// Kline interval codes, the <see cref="Interval.Value"/> of each chart interval. Case matters:
    /// "1m" is one minute and "1M" is one month.
    /// </summary>
    public static class KlineInterval
    {
        public const string OneSecond = "1s";
        public const string ThreeSeconds = "3s";
        public const string FiveSeconds = "5s";
        public const string FifteenSeconds = "15s";
        public const string ThirtySeconds = "30s";
        public const string FourtyFiveSeconds = "45s";
        public const string OneMinute = "1m";
        public const string ThreeMinutes = "3m";
        public const string FifteenMinutes = "15m";
        public const string ThirtyMinutes = "30m";
        public const string OneHour = "1h";
        public const string TwoHour = "2h";
        public const string FourHour = "4h";
        public const string SixHour = "6h";
        public const string EightHour = "8h";
        public const string TwelveHour = "12h";
        public const string OneDay = "1d";
        public const string ThreeDay = "3d";
        public const string OneWeek = "1w";
        public const string OneMonth = "1M";
    }
}
