/*
 * Holds fixed lengths and ranges for an encrypted layout and derives a 32-byte key from a salt
 * combined with the device identifier. The key depends on the device, so the same salt gives
 * different keys on different machines.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Mivora
{
    /// <summary>
    /// Wire-format offsets and lengths for the cipher envelope, defined as compile-time constants.
    /// </summary>
    internal static class CryptoLayout
    {
        // HMAC-SHA256 digest length.
        internal const int HmacLength = 32;

        // AES block / IV length.
        internal const int IvLength = 16;

        // Primary-lock pad length range.
        internal const int PrimaryPadMin = 17;
        internal const int PrimaryPadMax = 83;

        // Mirror-lock pad length range.
        internal const int MirrorPadMin = 41;
        internal const int MirrorPadMax = 151;

        // Key derivation: SHA256(Salt + DeviceId).
        internal static byte[] DeriveKey(string salt)
        {
            // The salt and device id are joined as text and encoded as UTF-8 before hashing. The
            // same salt on the same device always yields the same 32 bytes.
            var stringToEncode = salt + DataPaths.GetDeviceId();
            using (SHA256 sha256 = SHA256.Create())
            {
                return sha256.ComputeHash(Encoding.UTF8.GetBytes(stringToEncode));
            }
        }
    }
}
