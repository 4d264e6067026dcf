/*
 * Seals and opens the plugin's state files in the envelope that CryptoLayout describes: a one-byte
 * pad length, that many random pad bytes, an AES IV, the AES-CBC ciphertext of the record, and an
 * HMAC-SHA256 over everything before it. The key comes from CryptoLayout.DeriveKey, so a file
 * opens only on the device that wrote it, and a file whose HMAC does not match opens as null.
 */
using System.IO;
using System.Security.Cryptography;

namespace Mivora
{
    internal static class StateEnvelope
    {
        internal static byte[] Seal(byte[] plain, string salt, int padMin, int padMax)
        {
            byte[] key = CryptoLayout.DeriveKey(salt);
            byte[] iv = new byte[CryptoLayout.IvLength];
            byte[] pad;
            using (var rng = new RNGCryptoServiceProvider())
            {
                byte[] one = new byte[1];
                rng.GetBytes(one);
                pad = new byte[padMin + one[0] % (padMax - padMin + 1)];
                rng.GetBytes(pad);
                rng.GetBytes(iv);
            }

            using (var body = new MemoryStream())
            {
                body.WriteByte((byte)pad.Length);
                body.Write(pad, 0, pad.Length);
                body.Write(iv, 0, iv.Length);
                using (Aes aes = Aes.Create())
                {
                    aes.Key = key;
                    aes.IV = iv;
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    using (ICryptoTransform enc = aes.CreateEncryptor())
                    {
                        byte[] cipher = enc.TransformFinalBlock(plain, 0, plain.Length);
                        body.Write(cipher, 0, cipher.Length);
                    }
                }
                byte[] mac;
                using (var hmac = new HMACSHA256(key))
                    mac = hmac.ComputeHash(body.GetBuffer(), 0, (int)body.Length);
                body.Write(mac, 0, mac.Length);
                return body.ToArray();
            }
        }

        /// <summary>
        /// Returns null when the data is too short, the pad length lies outside [padMin, padMax],
        /// the HMAC does not match or the ciphertext does not decrypt.
        /// </summary>
        internal static byte[] Open(byte[] data, string salt, int padMin, int padMax)
        {
            if (data == null || data.Length < 1) return null;
            int padLength = data[0];
            if (padLength < padMin || padLength > padMax) return null;
            int ivOffset = 1 + padLength;
            int cipherOffset = ivOffset + CryptoLayout.IvLength;
            int macOffset = data.Length - CryptoLayout.HmacLength;
            if (macOffset <= cipherOffset) return null;

            byte[] key = CryptoLayout.DeriveKey(salt);
            byte[] mac;
            using (var hmac = new HMACSHA256(key))
                mac = hmac.ComputeHash(data, 0, macOffset);
            int diff = 0;
            for (int i = 0; i < CryptoLayout.HmacLength; i++) diff |= mac[i] ^ data[macOffset + i];
            if (diff != 0) return null;

            byte[] iv = new byte[CryptoLayout.IvLength];
            System.Array.Copy(data, ivOffset, iv, 0, iv.Length);
            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = key;
                    aes.IV = iv;
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    using (ICryptoTransform dec = aes.CreateDecryptor())
                        return dec.TransformFinalBlock(data, cipherOffset, macOffset - cipherOffset);
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
        }
    }
}
