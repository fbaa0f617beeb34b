/*
 * Wraps ObservableCollection so that its changes and change notices run through
 * Helpers.Executor.UseMainThread, and adds bulk operations. The single-item methods hide the base
 * ones with new, so they apply only when called through this type. Calls made through a base-class
 * or interface reference skip them, though their notices still pass the overridden
 * OnCollectionChanged. Reset fills Items directly and raises one Reset notice, while AddRange and
 * RemoveRange raise one notice per item.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.ComponentModel;

namespace JalbeDex.ApplicationCore.Utilities;
public class EnhancedObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>
{
    public EnhancedObservableCollection() : base() { }

    public EnhancedObservableCollection(IEnumerable<T> collection) : base(collection) { }

    public EnhancedObservableCollection(List<T> list) : base(list) { }

    /// <summary>
    /// Items is the live inner list, so writes through it change the collection without raising any
    /// notice.
    /// </summary>
    public IList<T> GetSource() => Items; // Expose the underlying data source

    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        // Every notice is handed to UseMainThread here, including those raised inside base Add,
        // Insert and Remove.
        Helpers.Executor.UseMainThread(() => base.OnCollectionChanged(e));
    }

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        Helpers.Executor.UseMainThread(() => base.OnPropertyChanged(e));
    }

    /// <summary>
    /// Replaces the item's entry in place (a Replace notice for views bound to it); an item not in
    /// the collection is left alone.
    /// </summary>
    public void UpdateItem(T item)
    {
        Helpers.Executor.UseMainThread(() =>
        {
            var index = IndexOf(item);
            if (index >= 0) SetItem(index, item);
        });
    }

    public void Prepend(T item)
    {
        Insert(0, item);
    }

    /// <summary>
    /// Replaces the contents with the range under one Reset notice.
    /// </summary>
    public void Reset(IEnumerable<T> range)
    {
        if (range is null) return;
        Helpers.Executor.UseMainThread(() =>
        {
            // Writing to Items skips per-item notices, and the single Reset notice below tells
            // views to reload everything.
            Items.Clear();
            foreach (var item in range) Items.Add(item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        });
    }

    /// <summary>
    /// Reset with the range read on the calling thread, for a range over a collection another
    /// thread changes.
    /// </summary>
    public void SafeReset(IEnumerable<T> range)
    {
        if (range is null) return;
        Reset(range.ToList());
    }

    public void Refresh()
    {
        Helpers.Executor.UseMainThread(() =>
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        });
    }

    /// <summary>
    /// Adds to Items without UseMainThread and without raising a notice, so views see these items
    /// only after a later notice such as Refresh.
    /// </summary>
    public void InitializeRange(IEnumerable<T> range)
    {
        if (range is null) return;

        using var enumerator = range.GetEnumerator();
        while (enumerator.MoveNext())
        {
            Items.Add(enumerator.Current);
        }
    }

    public void AddRange(IList<T> range, NotifyCollectionChangedAction notifyCollectionChangedAction = NotifyCollectionChangedAction.Reset)
    {
        if (range is null) return;

        Helpers.Executor.UseMainThread(() =>
        {
            // Add here is this class's hiding Add, which passes through UseMainThread again, so
            // three items give three Add notices.
            foreach (var item in range) Add(item);
        });
    }

    public void RemoveRange(IEnumerable<T> range)
    {
        if (range is null) return;

        Helpers.Executor.UseMainThread(() =>
        {
            using var e = range.GetEnumerator();

            while (e.MoveNext())
            {
                var item = e.Current;

                // An item that is not present is skipped, because base Remove returns false for
                // it.
                base.Remove(item);
            }
        });
    }

    public new void Add(T item)
    {
        Helpers.Executor.UseMainThread(() => base.Add(item));
    }

    public new void Remove(T item)
    {
        Helpers.Executor.UseMainThread(() => base.Remove(item));
    }

    public new bool Contains(T item)
    {
        // The result stays false unless the delegate has run by the time value is returned.
        bool value = false;

        Helpers.Executor.UseMainThread(()
            => value = base.Contains(item));

        return value;
    }

    public new void Insert(int index, T item)
    {
        Helpers.Executor.UseMainThread(() => base.Insert(index, item));
    }

    public new void Move(int oldIndex, int newIndex)
    {
        Helpers.Executor.UseMainThread(() => base.Move(oldIndex, newIndex));
    }

    public new void Clear()
    {
        Helpers.Executor.UseMainThread(() => base.Clear());
    }
}
