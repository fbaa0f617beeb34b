using JalbeDex.ApplicationCore.Services.State;

namespace JalbeDex.Tests.Presentation;

/// <summary>A renavigator the forms' tests await: completed when the form moves on.</summary>
internal sealed class SignalRenavigator : IRenavigator
{
    public readonly TaskCompletionSource Renavigated = new(TaskCreationOptions.RunContinuationsAsynchronously);
    public void Renavigate() => Renavigated.TrySetResult();
}
