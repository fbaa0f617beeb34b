/*
 * Events that can play a sound: signal levels, order fills, positions opening and closing, stop
 * loss or take profit triggers, session opens and closes, notification outcomes and voice notices.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Sounds
{
    public enum SoundType
    {
        SignalLevel,
        OrderFilled,
        Notification,
        PositionOpened,
        PositionClosed,
        StopLossOrTakeProfitTriggered,
        AsianSessionOpen,
        EuropeanSessionOpen,
        AmericanSessionOpen,
        AsianSessionClose,
        EuropeanSessionClose,
        AmericanSessionClose,
        NotificationError,
        NotificationSuccess,
        VoiceNotice
    }
}
