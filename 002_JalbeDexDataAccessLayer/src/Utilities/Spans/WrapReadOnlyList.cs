/*
 * Exposes an array through the generic and non-generic list interfaces. Reads, counts, searches
 * and copies go straight to the array, and every add, insert, remove, clear or indexer set throws
 * NotSupportedException. Every member is an explicit interface implementation, so it is reachable
 * only through an interface reference.
 */
using System.Collections;

namespace JalbeDex.DataAccessLayer.Utilities.Spans;

/// <summary>
/// A simple readonly list wrapper that wraps an array to keep it from being modified.
/// </summary>
/// <typeparam name="T">The element type.</typeparam>
internal sealed class WrapReadOnlyList<T>(T[] array) : IList, IReadOnlyList<T>, IList<T>
{
    /// <summary>
    /// The array is held by reference, not copied, so writes made through the caller's own array
    /// reference show through this wrapper.
    /// </summary>
    private readonly T[] array = array;

    IEnumerator<T> IEnumerable<T>.GetEnumerator() => ((IEnumerable<T>)array).GetEnumerator();

    int ICollection<T>.Count => array.Length;

    bool ICollection<T>.IsReadOnly => true;

    T IList<T>.this[int index]
    {
        get => array[index];
        set => throw new NotSupportedException();
    }

    void ICollection<T>.Add(T item) =>
        throw new NotSupportedException();

    void ICollection<T>.Clear() =>
        throw new NotSupportedException();

    /// <summary>
    /// Equality uses the default comparer for T; IndexOf below returns -1 when the item is absent.
    /// </summary>
    bool ICollection<T>.Contains(T item) =>
        array.Contains(item);

    /// <summary>
    /// The parameter hides the field, hence this.array as the source; a destination too short from
    /// arrayIndex makes the copy throw.
    /// </summary>
    void ICollection<T>.CopyTo(T[] array, int arrayIndex) =>
        this.array.CopyTo(array, arrayIndex);

    bool ICollection<T>.Remove(T item) =>
        throw new NotSupportedException();

    int IList<T>.IndexOf(T item) =>
        Array.IndexOf(array, item);

    void IList<T>.Insert(int index, T item) =>
        throw new NotSupportedException();

    void IList<T>.RemoveAt(int index) =>
        throw new NotSupportedException();

    int IReadOnlyCollection<T>.Count =>
        array.Length;

    T IReadOnlyList<T>.this[int index] =>
        array[index];

    IEnumerator IEnumerable.GetEnumerator() => array.GetEnumerator();

    int ICollection.Count => array.Length;
    bool ICollection.IsSynchronized => false;
    /// <summary>
    /// The wrapper, not the array, is the lock object, so locking on it does not coordinate with
    /// code that locks the array.
    /// </summary>
    object ICollection.SyncRoot => this;
    void ICollection.CopyTo(Array array, int index) =>
        ((ICollection)this.array).CopyTo(array, index);

    object? IList.this[int index]
    {
        // Value-type elements are boxed when read through this non-generic indexer.
        get => array[index];
        set => throw new NotSupportedException();
    }

    /// <summary>
    /// Both flags are true, telling non-generic callers that neither size nor elements can change.
    /// </summary>
    bool IList.IsFixedSize => true;
    bool IList.IsReadOnly => true;

    int IList.Add(object? value) =>
        throw new NotSupportedException();

    void IList.Clear() =>
        throw new NotSupportedException();

    /// <summary>
    /// Uses the array's own object-based search, so a value of the wrong type is simply reported as
    /// absent.
    /// </summary>
    bool IList.Contains(object? value) =>
        ((IList)array).Contains(value);

    int IList.IndexOf(object? value) =>
        ((IList)array).IndexOf(value);

    void IList.Insert(int index, object? value) =>
        throw new NotSupportedException();

    void IList.Remove(object? value) =>
        throw new NotSupportedException();

    void IList.RemoveAt(int index) =>
        throw new NotSupportedException();
}
