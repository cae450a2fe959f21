/*
 * Converts between plain strings and SecureString. Only the unmanaged buffer used while reading a
 * SecureString back is zeroed.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace ZalmeVo.Core
{
    public static class CustomStringExtensions
    {
        public static SecureString ToSecureString(this string value)
        {
            var secureString = new SecureString();
            // A null input gives an empty SecureString instead of throwing.
            foreach (var character in value ?? "")
            {
                secureString.AppendChar(character);
            }

            // After this, the result cannot be appended to or changed.
            secureString.MakeReadOnly();
            return secureString;
        }

        public static string ToPlainString(this SecureString value)
        {
            var pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                // Runs even if building the managed string throws, so the unmanaged copy is zeroed
                // and freed every time.
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}
