/*
 * Access gate with a settable HasAccess, a bool callback for permission changes, and an async
 * Initialize.
 */
using System;
using System.Threading.Tasks;

namespace JalbeDex.ApplicationCore.Services;

public interface IPaywall
{
    bool HasAccess { get; set; }
    void AccessDeniedAction();
    Action<bool> PermissionChanged { get; set; }
    Task Initialize();
}
