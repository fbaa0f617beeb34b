/*
 * Serves as a base for observable objects. Derived setters go through the SetProperty family,
 * which stores a new value and raises PropertyChanged only when the value differs by
 * EqualityComparer<T>.Default, then optionally runs a callback. Each instance also keeps the
 * L.Instance singleton read at construction, and exposes it while hiding it from both JSON
 * serializers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using JalbeDex.ApplicationCore.Localization.Services;
using JalbeDex.ApplicationCore.Localization.Slugs;

namespace JalbeDex.ApplicationCore.Utilities;

/// <summary>
/// A base class that implements the <see cref="INotifyPropertyChanged"/> interface.
/// </summary>
public class NotifyPropertyChangedBase : INotifyPropertyChanged
{
    private readonly L localization;

    [Newtonsoft.Json.JsonIgnore][System.Text.Json.Serialization.JsonIgnore] public L L => localization;

    protected NotifyPropertyChangedBase() => localization = L.Instance;

    /// <inheritdoc />
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// Lets code in the same assembly raise the event for any property name from outside the class.
    /// </summary>
    internal void NotifyPropertyChanged(string propertyName) => OnPropertyChanged(propertyName);

    protected T GetProperty<T>(ref T field, [CallerMemberName] string propertyName = null!) => field;

    protected void SetProperty<T>(
        ref T field,
        T value,
        [CallerMemberName] string propertyName = null!)
    {
        // Equal values return early with no event and no callback, so setting a property to its
        // current value is silent.
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return;
        }

        // The field is written before the event so that handlers reading the property see the new
        // value.
        field = value;
        OnPropertyChanged(propertyName);
    }

    protected void SetProperty<T>(
        ref T field,
        T value,
        Action? afterSetAction,
        [CallerMemberName] string propertyName = null!)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return;
        }

        field = value;
        OnPropertyChanged(propertyName);
        // The callback runs only after every PropertyChanged handler has returned.
        afterSetAction?.Invoke();
    }

    /// <summary>
    /// The compiler picks this overload over the Action one when the callback lambda takes a
    /// parameter. The callback receives the value held before the assignment.
    /// </summary>
    protected void SetProperty<T>(
        ref T field,
        T value,
        Action<T>? afterSetAction,
        [CallerMemberName] string propertyName = null!)
    {
        T previousValue = field;
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return;
        }

        field = value;
        OnPropertyChanged(propertyName);
        afterSetAction?.Invoke(previousValue);
    }

    protected void SetPropertyWithPreviousValue<T>(
        ref T field,
        T value,
        Action<T>? afterSetAction = null,
        [CallerMemberName] string propertyName = null!)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return;
        }

        T? previousValue = field;
        field = value;
        OnPropertyChanged(propertyName);
        afterSetAction?.Invoke(previousValue);
    }

    /// <summary>
    /// A null value is dropped without touching the field or raising the event. For non-nullable
    /// value types the value is never null, so this behaves like SetProperty.
    /// </summary>
    protected void SetNotNullableProperty<T>(
        ref T field,
        T value,
        Action? afterSetAction = null,
        [CallerMemberName] string propertyName = null!)
    {
        if (value != null)
        {
            SetProperty(ref field, value, afterSetAction, propertyName);
        }
    }
}
