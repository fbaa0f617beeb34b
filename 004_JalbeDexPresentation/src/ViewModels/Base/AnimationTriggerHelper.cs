/*
 * Signals observers to replay a highlight animation. Each accepted trigger stores the requested
 * repeat count and then bumps a counter that observers watch. Trigger moves the call to the main
 * thread first, and TriggerCore drops any call that arrives within five seconds of the last
 * accepted one.
 */
namespace JalbeDex.Presentation.ViewModels.Base;

using JalbeDex.ApplicationCore.Utilities;

public class AnimationTriggerHelper : NotifyPropertyChangedBase
{
    private int _animationTriggerCounter;

    public int AnimationTriggerCounter
    {
        get => _animationTriggerCounter;
        private set => SetProperty(ref _animationTriggerCounter, value);
    }

    private int _levelTriggeredHighlightRepeatCount = 1;
    public int LevelTriggeredHighlightRepeatCount
    {
        get => _levelTriggeredHighlightRepeatCount;
        set => SetProperty(ref _levelTriggeredHighlightRepeatCount, value);
    }

    private const double TriggerThrottleSeconds = 5.0;

    private DateTime _lastTriggerTime = DateTime.MinValue;

    public void Trigger(int count)
    {
        ApplicationCore.Helpers.Executor.UseMainThread(() => { TriggerCore(count); });
    }

    internal void TriggerCore(int count)
    {
        var now = DateTime.UtcNow;
        if ((now - _lastTriggerTime).TotalSeconds < TriggerThrottleSeconds)
            return;
        _lastTriggerTime = now;

        // The repeat count is set before the counter changes, so anything reacting to the counter
        // already reads the new count.
        LevelTriggeredHighlightRepeatCount = count;
        AnimationTriggerCounter++;
    }
}
