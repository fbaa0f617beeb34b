/*
 * Ties mouse, keyboard and hotkey input on an order book plot to its adapter and to the
 * notification manager. Moving over the plot turns the cursor's pixel position into a plot Y value
 * that the adapter keeps as the highlighted coordinate, and leaving clears it. Every key press,
 * key release and key check sends the current hotkey state to the notification manager. Hotkey
 * actions are mapped to adapter methods, and a plain left click with no modifiers and no
 * left-click binding runs the adapter's auto-link command.
 */
using System.Windows.Input;

using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookManagers;

using ScottPlot;


namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookBase
{
	public abstract class BaseOrderBookInteraction(IPlotControl plotControl, OrderBookAdapter adapter, HotkeysGroup controlHotkeys, OrderBookActionNotificationManager actionNotificationManager) : BaseCommonInteraction(plotControl, controlHotkeys)
	{
		protected readonly OrderBookAdapter Adapter = adapter;
		protected readonly OrderBookActionNotificationManager ActionNotificationManager = actionNotificationManager;

		/// <summary>
		/// Panning is turned off while the shared adapter forces centering, so a drag cannot move
		/// the view away from the centered position.
		/// </summary>
		protected override bool IsPanEnabled => !Adapter.SharedOrderBookAdapter.IsForcedCentering;

		public override void MouseLeave()
		{
			base.MouseLeave();

			// Null means nothing is highlighted once the cursor is outside the plot.
			Adapter.HighlightedYCoordinate = null;
		}

		public override void OnMouseMove(DpiMousePosition dpiMousePosition, MouseEventArgs e)
		{
			// The DPI-scaled pixel position is turned into plot coordinates, and only Y is kept.
			// The adapter is updated before the base handling runs.
			Adapter.HighlightedYCoordinate = PlotControl.Plot.GetCoordinates(dpiMousePosition.DpiX, dpiMousePosition.DpiY).Y;
			base.OnMouseMove(dpiMousePosition, e);
		}

		public override void CheckPressedKeys()
		{
			base.CheckPressedKeys();
			ActionNotificationManager.SetHotkeyState(GetNotificationState());
		}

		protected override void OnAfterKeyDown(Key key)
		{
			ActionNotificationManager.SetHotkeyState(GetNotificationState());
		}

		protected override void OnAfterKeyUp(Key key)
		{
			ActionNotificationManager.SetHotkeyState(GetNotificationState());
		}
		public override void MouseUp(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e)
		{
			// This runs only for the left button with no keys held and with no hotkey action bound
			// to a left click.
			if (e.ChangedButton == MouseButton.Left && HotkeysGroup.PressedKeys.Count == 0 && HotkeysGroup.GetHotkeyAction(MouseKeyType.LeftClick) == HotkeyAction.None)
			{
				// If the adapter has no command set, the null-conditional call does nothing.
				Adapter.TriggerAutoLinkCommand?.Execute(null);
			}
		}
		protected override void ExecuteActionCore(HotkeyAction action) => Adapter.ApplyAction(action);
		private HotkeyNotificationState GetNotificationState() => HotkeysGroup.GetNotificationState();

		/// <summary>
		/// Indexer assignment replaces any entry the base class already stored for the same action
		/// instead of throwing on a duplicate key. The cluster-interval actions map to the
		/// adapter's time-interval methods.
		/// </summary>
		protected override void RegisterInternalActions(Dictionary<HotkeyAction, System.Action> actions)
		{
			actions[HotkeyAction.IncreasePrecision] = Adapter.IncreasePrecision;

			actions[HotkeyAction.DecreasePrecision] = Adapter.DecreasePrecision;

			actions[HotkeyAction.IncreaseDynamicPrecision] = Adapter.IncreaseDynamicPrecision;

			actions[HotkeyAction.DecreaseDynamicPrecision] = Adapter.DecreaseDynamicPrecision;
			actions[HotkeyAction.SyncDynamicPrecision] = Adapter.SyncDynamicPrecision;

			actions[HotkeyAction.IncreaseClusterInterval] = Adapter.IncreaseTimeInterval;

			actions[HotkeyAction.DecreaseClusterInterval] = Adapter.DecreaseTimeInterval;

			// This lambda and the ones below read the delegate from the adapter each time the
			// hotkey fires. A delegate assigned after registration is therefore still the one that
			// runs.
			actions[HotkeyAction.IncreaseBaseValueModifier] = () => Adapter.IncreaseBaseValueModifier.Invoke();

			actions[HotkeyAction.DecreaseBaseValueModifier] = () => Adapter.DecreaseBaseValueModifier.Invoke();

			actions[HotkeyAction.IncreaseBaseValue] = () => Adapter.IncreaseBaseValue.Invoke();

			actions[HotkeyAction.DecreaseBaseValue] = () => Adapter.DecreaseBaseValue.Invoke();

			actions[HotkeyAction.IncreaseTrailingStopCallbackRate] = () => Adapter.IncreaseTrailingStopCallbackRate.Invoke();

			actions[HotkeyAction.DecreaseTrailingStopCallbackRate] = () => Adapter.DecreaseTrailingStopCallbackRate.Invoke();

			actions[HotkeyAction.IncreaseAutoTakeProfitRange] = () => Adapter.IncreaseAutoTakeProfitRange.Invoke();

			actions[HotkeyAction.DecreaseAutoTakeProfitRange] = () => Adapter.DecreaseAutoTakeProfitRange.Invoke();

			actions[HotkeyAction.IncreaseAutoStopLossRange] = () => Adapter.IncreaseAutoStopLossRange.Invoke();

			actions[HotkeyAction.DecreaseAutoStopLossRange] = () => Adapter.DecreaseAutoStopLossRange.Invoke();
		}

	}

}
