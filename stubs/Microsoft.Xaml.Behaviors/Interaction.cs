// Stand-in for Microsoft.Xaml.Behaviors.Wpf (package not served): the Interaction.Behaviors and
// Interaction.Triggers attached collections, and the XAML namespace the library is used under.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]
[assembly: XmlnsPrefix("http://schemas.microsoft.com/xaml/behaviors", "b")]

namespace Microsoft.Xaml.Behaviors;

public static class Interaction
{
    // Named apart from the Get methods so that XAML goes through GetBehaviors / GetTriggers,
    // which create the collection on first use.
    private static readonly DependencyProperty BehaviorsProperty =
        DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

    private static readonly DependencyProperty TriggersProperty =
        DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null));

    public static BehaviorCollection GetBehaviors(DependencyObject obj)
    {
        if (obj.GetValue(BehaviorsProperty) is not BehaviorCollection behaviors)
        {
            behaviors = new BehaviorCollection();
            obj.SetValue(BehaviorsProperty, behaviors);
            behaviors.Attach(obj);
        }
        return behaviors;
    }

    public static TriggerCollection GetTriggers(DependencyObject obj)
    {
        if (obj.GetValue(TriggersProperty) is not TriggerCollection triggers)
        {
            triggers = new TriggerCollection();
            obj.SetValue(TriggersProperty, triggers);
            triggers.Attach(obj);
        }
        return triggers;
    }
}

/// <summary>
/// A collection whose items are attached to its object while they are in it.
/// </summary>
public abstract class AttachedCollection<T> : FreezableCollection<T> where T : DependencyObject
{
    private DependencyObject? _associatedObject;

    protected AttachedCollection()
    {
        ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
    }

    internal void Attach(DependencyObject associatedObject)
    {
        _associatedObject = associatedObject;
        foreach (var item in this)
            AttachItem(item, associatedObject);
    }

    internal void Detach()
    {
        foreach (var item in this)
            DetachItem(item);
        _associatedObject = null;
    }

    protected abstract void AttachItem(T item, DependencyObject associatedObject);

    protected abstract void DetachItem(T item);

    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (_associatedObject is null)
            return;

        if (e.OldItems is not null)
            foreach (T item in e.OldItems)
                DetachItem(item);

        if (e.NewItems is not null)
            foreach (T item in e.NewItems)
                AttachItem(item, _associatedObject);
    }
}

public sealed class BehaviorCollection : AttachedCollection<Behavior>
{
    protected override void AttachItem(Behavior item, DependencyObject associatedObject) => item.Attach(associatedObject);

    protected override void DetachItem(Behavior item) => item.Detach();

    protected override Freezable CreateInstanceCore() => new BehaviorCollection();
}

public sealed class TriggerCollection : AttachedCollection<TriggerBase>
{
    protected override void AttachItem(TriggerBase item, DependencyObject associatedObject) => item.Attach(associatedObject);

    protected override void DetachItem(TriggerBase item) => item.Detach();

    protected override Freezable CreateInstanceCore() => new TriggerCollection();
}

public sealed class TriggerActionCollection : AttachedCollection<TriggerAction>
{
    protected override void AttachItem(TriggerAction item, DependencyObject associatedObject) => item.Attach(associatedObject);

    protected override void DetachItem(TriggerAction item) => item.Detach();

    protected override Freezable CreateInstanceCore() => new TriggerActionCollection();
}
