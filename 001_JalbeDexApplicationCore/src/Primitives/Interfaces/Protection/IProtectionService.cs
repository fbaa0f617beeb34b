/*
 * Two-way string protection; Unprotect takes the base64 string form.
 */
namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Protection
{
    public interface IProtectionService
    {
        string Protect(string data);
        string Unprotect(string base64String);
    }
}
