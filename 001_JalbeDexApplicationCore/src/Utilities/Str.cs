/*
 * Compares strings case-insensitively using the invariant culture. Two nulls are equal, and null
 * against a non-null string is not.
 */
using System;

namespace JalbeDex.ApplicationCore.Utilities
{
    public static class Str
    {
        public static bool Equals(string a, string b) => string.Equals(a, b, StringComparison.InvariantCultureIgnoreCase);
        public static bool NotEquals(string a, string b) => !string.Equals(a, b, StringComparison.InvariantCultureIgnoreCase);
    }
}
