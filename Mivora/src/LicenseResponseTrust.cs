/*
 * Two stateless checks on license state: one decides whether a server rejection may clear the
 * cached license, the other whether a cached license may still be used offline. Neither reads a
 * clock or storage. Callers pass in the status code, the signature result and both times, so the
 * same inputs always give the same answer.
 */
using System;

namespace Mivora
{
    /// <summary>
    /// Trust gates for license validation responses, kept as pure
    /// functions: whether a rejection may clear the cache, and
    /// whether a cached license is still within its grace window.
    /// </summary>
    internal static class LicenseResponseTrust
    {
        /// <summary>
        /// 7-day grace window for a cached license.
        /// </summary>
        internal static readonly TimeSpan OfflineGracePeriod =
            TimeSpan.FromDays(7);

        /// <summary>
        /// Grace window for cached lifetime licenses.
        /// </summary>
        internal static readonly TimeSpan LifetimeOfflineGracePeriod =
            TimeSpan.FromDays(365);

        /// <summary>
        /// A rejection only proves anything when the response is a
        /// 401 or 403 and the signature verifies. HTML proxy errors,
        /// TLS failures, proxy interception, and transport errors
        /// must not destroy a previously-valid cache.
        /// </summary>
        internal static bool RejectionMayClearCache(
            int statusCode, bool signatureVerified)
        {
            // Both conditions must hold. An unsigned 403 returns false, and so does a signed 500,
            // so no other status or unverified reply can clear the cache.
            return (statusCode == 401 || statusCode == 403)
                && signatureVerified;
        }

        /// <summary>
        /// True when a cached license is valid and was last validated
        /// no longer ago than the grace window for its license type,
        /// measured up to <paramref name="nowUtc"/>.
        /// </summary>
        internal static bool CachedLicenseWithinGrace(
            bool isValid,
            string licenseType,
            DateTime lastValidatedUtc,
            DateTime nowUtc)
        {
            // Only the exact lowercase string "lifetime" selects 365 days. Null, "Lifetime" or any
            // other value gets 7 days.
            TimeSpan window = licenseType == "lifetime"
                ? LifetimeOfflineGracePeriod
                : OfflineGracePeriod;
            // The limit is inclusive: a license validated exactly 7 days before nowUtc still
            // passes, and one tick later it fails. A lastValidatedUtc later than nowUtc gives a
            // negative span, which also passes.
            return isValid
                && nowUtc - lastValidatedUtc <= window;
        }
    }
}
