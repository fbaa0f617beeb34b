/*
 * Turns mouse clicks on the order book plot into configured actions. MouseDown acts only when
 * Adapter.MouseResponseType is OnPress, and MouseUp only when it is OnRelease. Each click
 * therefore fires its action once, or never for any other setting. HandleMouseClick maps the
 * button through DeviceHelper.GetMouseKey and passes the key to ExecuteActionByMouseKey. The base
 * handler always runs afterwards.
 */
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookManagers;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using ScottPlot;
using System.Windows.Input;

namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookPlot
{
    public class OrderBookInteraction : BaseOrderBookInteraction
    {
        public OrderBookInteraction(IPlotControl control, OrderBookAdapter adapter, HotkeysGroup hotkeysGroup, OrderBookActionNotificationManager actionNotificationManager)
            : base(control, adapter, hotkeysGroup, actionNotificationManager)
        {
            InitializedRegistries();
        }

        /// <summary>
        /// 마우스를 클릭하면, 그 기능에 따라 반응합니다.
        /// </summary>
        void HandleMouseClick(MouseButton mouseButton)
        {
            MouseKeyType mouseKey = DeviceHelper.GetMouseKey(mouseButton);
            // Buttons with no mapped key are ignored.
            if (mouseKey == MouseKeyType.None)
                return;

            ExecuteActionByMouseKey(mouseKey);
        }

        public override void MouseDown(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e)
        {
            // The action runs before base.MouseDown, so it sees the state from before the base
            // class handles the press.
            if (Adapter.MouseResponseType == MouseResponseType.OnPress)
                HandleMouseClick(e.ChangedButton);

            base.MouseDown(dpiMousePosition, e);
        }

        public override void MouseUp(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e)
        {
            if (Adapter.MouseResponseType == MouseResponseType.OnRelease)
                HandleMouseClick(e.ChangedButton);

            base.MouseUp(dpiMousePosition, e);
        }
    }
}
