// Stand-in for Microsoft.Xaml.Behaviors.Wpf (package not served): Behavior and Behavior<T>, objects
// attached to an element through Interaction.Behaviors.
using System.Windows;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors;

public abstract class Behavior : Animatable
{
    public DependencyObject? AssociatedObject { get; private set; }

    internal void Attach(DependencyObject associatedObject)
    {
        if (ReferenceEquals(AssociatedObject, associatedObject))
            return;
        if (AssociatedObject is not null)
            throw new InvalidOperationException("A behavior can be attached to one object only.");
        AssociatedObject = associatedObject;
        OnAttached();
    }

    internal void Detach()
    {
        if (AssociatedObject is null)
            return;
        OnDetaching();
        AssociatedObject = null;
    }

    protected virtual void OnAttached()
    {
    }

    protected virtual void OnDetaching()
    {
    }

    protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType())!;
}

public abstract class Behavior<T> : Behavior where T : DependencyObject
{
    public new T AssociatedObject => (T)base.AssociatedObject!;
}
