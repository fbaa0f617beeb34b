using JalbeDex.ApplicationCore.Services;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Paywall
{
    /// <summary>
    /// Marker surface for entities that gate their behavior behind a paid plan. Implemented by any
    /// component that needs to react to <see cref="IPaywall"/> access changes.
    /// </summary>
    public interface IPaidFeature
    {
        /// <summary>
        /// init-only, so whether the component is gated is fixed once the object is built.
        /// </summary>
        bool IsPaidFeature { get; init; }
        IPaywall Paywall { get; }
    }
}
