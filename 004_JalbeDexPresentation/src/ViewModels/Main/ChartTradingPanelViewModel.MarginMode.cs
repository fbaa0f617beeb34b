using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.Presentation.ViewModels.Main
{
    public sealed partial class ChartTradingPanelViewModel
    {
        /// <summary>
        /// Margin mode of the open futures position of the pair; cross when there is none.
        /// </summary>
        public string MarginModeDisplay =>
            GetOpenPositionForPair()?.MarginType == CommonMarginType.Isolated ? "Isolated" : "Cross";
    }
}
