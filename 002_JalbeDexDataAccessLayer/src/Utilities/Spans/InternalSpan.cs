/*
 * Reinterprets memory in place without copying: AsSpan views a value passed by reference as a span
 * of another element type, and At indexes a reinterpreted reference.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace JalbeDex.DataAccessLayer.Utilities.Spans;

internal static class InternalSpan
{
    internal static ReadOnlySpan<TTo> AsSpan<TFrom, TTo>(in TFrom buffer, int length) =>
        MemoryMarshal.CreateReadOnlySpan(in Unsafe.As<TFrom, TTo>(ref Unsafe.AsRef(in buffer)), length);

    internal static ref TTo At<TFrom, TTo>(ref TFrom source, int index) =>
        ref Unsafe.Add(ref Unsafe.As<TFrom, TTo>(ref source), index);
}
