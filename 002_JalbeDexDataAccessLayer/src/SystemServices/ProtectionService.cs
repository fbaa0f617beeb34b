/*
 * Encrypts text as UTF-8 bytes with Windows DPAPI bound to the current user and stores it as
 * Base64; Unprotect undoes those steps in reverse order.
 */
using JalbeDex.ApplicationCore.Primitives.Interfaces.Protection;
using System.Security.Cryptography;
using System.Text;

namespace JalbeDex.DataAccessLayer.SystemServices
{
    public class ProtectionService : IProtectionService
    {
        public string Protect(string data) 
            => Convert.ToBase64String(
                ProtectedData.Protect(Encoding.UTF8.GetBytes(data), null, DataProtectionScope.CurrentUser));

        public string Unprotect(string base64String)
        {
            // This throws on input that is not Base64 or was protected under another user account.
            var bytes = ProtectedData.Unprotect(Convert.FromBase64String(base64String), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
