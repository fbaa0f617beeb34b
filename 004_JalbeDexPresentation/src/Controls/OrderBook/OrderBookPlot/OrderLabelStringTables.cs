namespace MemoryExtension
{
    /// <summary>
    /// Reads a string-table member through a lambda, as the order labels call it.
    /// </summary>
    public static class Refl
    {
        public static string Res(System.Func<string> member) => member();
    }
}

namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookPlot
{
    // Hidden string tables the order and position labels read; the members are declared so that
    // the code compiles, with no text behind them.
    internal static class g
    {
        public static string StopLossLabel => string.Empty;
        public static string TakeProfitLabel => string.Empty;
        public static string TrailingStopLabel => string.Empty;
        public static string 겡 => string.Empty;
        public static string 겢 => string.Empty;
        public static string 겤 => string.Empty;
        public static string 결 => string.Empty;
        public static string 겱 => string.Empty;
        public static string 겲 => string.Empty;
        public static string 무 => string.Empty;
        public static string 주문수량 => string.Empty;
    }

    internal static class o
    {
        public static string i => string.Empty;
        public static string 겉 => string.Empty;
        public static string 겨 => string.Empty;
        public static string 겫 => string.Empty;
    }
}

namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookPlot
{
    // Hidden localization tables the analytics labels read; the members are declared with no text behind them.
    internal static class LocalizationAdapter
    {
        public static string LevelText => string.Empty;
    }

    internal static class LanguageAdapter
    {
        public static string SeparatorText => string.Empty;
        public static string CoinsText => string.Empty;
    }
}
