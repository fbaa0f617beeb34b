// Stand-in for Microsoft.Xaml.Behaviors.Wpf (package not served): triggers and the actions they
// invoke (TriggerBase, EventTriggerBase<T>, TriggerAction<T>).
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors;

public abstract class TriggerAction : Animatable
{
    public DependencyObject? AssociatedObject { get; private set; }

    internal void Attach(DependencyObject associatedObject)
    {
        AssociatedObject = associatedObject;
        OnAttached();
    }

    internal void Detach()
    {
        OnDetaching();
        AssociatedObject = null;
    }

    internal void CallInvoke(object parameter) => Invoke(parameter);

    protected abstract void Invoke(object parameter);

    protected virtual void OnAttached()
    {
    }

    protected virtual void OnDetaching()
    {
    }

    protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType())!;
}

public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
{
    public new T AssociatedObject => (T)base.AssociatedObject!;
}

[ContentProperty("Actions")]
public abstract class TriggerBase : Animatable
{
    public DependencyObject? AssociatedObject { get; private set; }

    public TriggerActionCollection Actions { get; }

    protected TriggerBase()
    {
        Actions = new TriggerActionCollection();
    }

    internal void Attach(DependencyObject associatedObject)
    {
        AssociatedObject = associatedObject;
        Actions.Attach(associatedObject);
        OnAttached();
    }

    internal void Detach()
    {
        OnDetaching();
        Actions.Detach();
        AssociatedObject = null;
    }

    /// <summary>
    /// Runs every action of the trigger with the given parameter.
    /// </summary>
    protected void InvokeActions(object parameter)
    {
        foreach (var action in Actions.ToList())
            action.CallInvoke(parameter);
    }

    protected virtual void OnAttached()
    {
    }

    protected virtual void OnDetaching()
    {
    }

    protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType())!;
}

/// <summary>
/// A trigger fired by an event of its object. The subclass subscribes to the event itself and
/// reports it through OnEvent.
/// </summary>
public abstract class EventTriggerBase : TriggerBase
{
    protected abstract string GetEventName();

    protected virtual void OnEvent(EventArgs eventArgs) => InvokeActions(eventArgs);
}

public abstract class EventTriggerBase<T> : EventTriggerBase where T : DependencyObject
{
    public new T AssociatedObject => (T)base.AssociatedObject!;
}
