/*
 * Checks that a license server response body carries an RSA signature made with the private key
 * that matches the embedded public key. VerifyRsa is the only entry point, and it reduces every
 * outcome to true or false. Inputs are checked in a fixed order: first the body, then the
 * signature text, then base64 decoding, and only after that are the key loaded and the signature
 * checked. A new crypto provider is made for each call, so no state is shared between
 * verifications.
 */
using System;
using System.Security.Cryptography;

namespace Mivora
{
    /// <summary>
    /// RSA-2048 RS256 verification of license server responses.
    /// The component holds only the public key. A peer that cannot
    /// sign with the private key cannot forge a validation response.
    /// </summary>
    internal static class LicenseSignature
    {
        /// <summary>
        /// Public key in the XML format read by
        /// RSACryptoServiceProvider.FromXmlString.
        /// </summary>
        internal const string PublicKeyXml =
            "<RSAKeyValue>"
            + "<Modulus>"
            +   "5wuO/SaqL3kI99CbxXJ/9OXbqZr9gqL/l5RM7VFlhQAG+fykTBIg"
            +   "RfHsWBWkYjhU1CPIeExIu8G7yzO+2GKGq4Cfdl5YnI9Ky/G0g7T8"
            +   "mccWeJVNvHbezyNUYLNYy9Ede3cOLdKnEFHzvk2xkcEhGYSQJlBk"
            +   "OHrng/PNua9DzQQgt3MogD7rzfAU4JR88dnK1foDIeXzrjM+cAmG"
            +   "fbUa6e57X2NXwboRDVESajN871aAOoOC28+qjjpHAXhcWaEx9Qcg"
            +   "1ULcWB1UgEVffRGTvIhLm4aldEkobJ1x+D03icOuxlJr2DIjTmnw"
            +   "2gD82+6eYeHEUekB+aJPGxJAR1PM7w=="
            + "</Modulus>"
            + "<Exponent>AQAB</Exponent>"
            + "</RSAKeyValue>";

        /// <summary>
        /// Verify an RS256 signature over the exact response-body
        /// bytes. Wraps RSACryptoServiceProvider.FromXmlString in
        /// a try/catch because the parser throws on malformed XML
        /// rather than returning a boolean, and we want every
        /// failure mode to look the same to the caller.
        /// <para>
        /// Returns <c>false</c> for: null/empty body, null/empty
        /// signature, malformed base64 in the signature header,
        /// unparseable public key, mismatched body, valid-shape but
        /// cryptographically invalid signature. No exceptions
        /// escape — the caller keeps one branch.
        /// </para>
        /// </summary>
        internal static bool VerifyRsa(
            byte[] bodyBytes, string signatureBase64)
        {
            // A null or empty body returns false before any decoding or key loading happens.
            if (bodyBytes == null || bodyBytes.Length == 0)
            {
                return false;
            }
            if (string.IsNullOrEmpty(signatureBase64))
            {
                return false;
            }
            if (string.IsNullOrEmpty(PublicKeyXml))
            {
                return false;
            }

            byte[] signatureBytes;
            try
            {
                // Decodes the header text into the raw signature bytes that the RSA check compares
                // against.
                signatureBytes = Convert.FromBase64String(signatureBase64);
            }
            catch (FormatException)
            {
                // A malformed header is a "fail closed" case — never
                // bubble the exception up to the caller, which shares
                // one branch.
                return false;
            }

            try
            {
                // A new provider is made per call and disposed of by the using block, so no key
                // state carries over between calls or threads.
                using (var rsa = new RSACryptoServiceProvider())
                {
                    // Loads only the modulus and exponent, so this provider can check signatures
                    // but never create them. Passing "SHA256" makes VerifyData hash the body
                    // itself and check it with PKCS#1 v1.5 padding.
                    rsa.FromXmlString(PublicKeyXml);
                    // SHA256 is hashed inside VerifyData.
                    return rsa.VerifyData(
                        bodyBytes, "SHA256", signatureBytes);
                }
            }
            catch (Exception)
            {
                // Any XML parse / crypto failure is a fail-closed
                // outcome.
                return false;
            }
        }
    }
}
