using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Security.Cryptography;

namespace Mivora
{
    internal static class LicenseState
    {
        private static readonly object _lock = new object();

        private static string _email;
        private static string _licenseType; // "free", "annual", "edu", "lifetime", or null
        private static bool _isValid;
        private static System.DateTime _lastValidated = System.DateTime.MinValue;

        // Minimum time between background revalidation attempts.
        private static readonly TimeSpan ConfigRefreshInterval = TimeSpan.FromHours(24);
        private static System.DateTime _lastAttemptUtc = System.DateTime.MinValue;
        // How long a previously validated license stays honoured when the server refuses it.
        private static readonly TimeSpan LicenseMinValidDuration = TimeSpan.FromHours(24);

        private static bool _initialized;
        private static readonly ManualResetEvent _validationDone = new ManualResetEvent(true);

        // Bounds concurrent revalidation to one background thread.
        private static bool _revalidationQueued;

        // Number of background validations still running.
        private static int _pendingValidations;

        // Tracks whether the server reported an eula_rate_exceeded condition during a validation.
        private static bool _eulaRateExceeded;

        // JSON string escaping. Avoids pulling in System.Web / DataContractJsonSerializer
        // for what is ultimately a one-shot string-keyed payload.
        internal static string JsonEscape(string s)
        {
            var sb = new StringBuilder(s.Length + 4);
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"':  sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n");  break;
                    case '\r': sb.Append("\\r");  break;
                    case '\t': sb.Append("\\t");  break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
            return sb.ToString();
        }

        // True when the value of `key` (as a string or a bare token) equals `value`, case-insensitive.
        private static bool JsonContains(string json, string key, string value)
        {
            string str = JsonExtractString(json, key);
            if (str != null)
                return string.Equals(str, value, StringComparison.OrdinalIgnoreCase);
            string token = JsonExtractBareToken(json, key);
            return token != null && string.Equals(token, value, StringComparison.OrdinalIgnoreCase);
        }

        // Extracts the bare (unquoted) token value of `key` from json, e.g. ,"key":42,.
        private static string JsonExtractBareToken(string json, string key)
        {
            string quotedKey = "\"" + key + "\"";
            int keyIndex = json.IndexOf(quotedKey, StringComparison.OrdinalIgnoreCase);
            if (keyIndex < 0) return null;
            int colon = json.IndexOf(':', keyIndex + quotedKey.Length);
            if (colon < 0) return null;

            int i = colon + 1;
            while (i < json.Length && char.IsWhiteSpace(json[i])) i++;
            int start = i;
            while (i < json.Length
                && (char.IsLetterOrDigit(json[i]) || json[i] == '.' || json[i] == '-'))
                i++;
            if (i == start) return null;
            return json.Substring(start, i - start);
        }

        // Extracts the string value of `key`, e.g. ,"key":"value",.
        // Returns null if the key is missing, the value is null, or the value is not a string.
        private static string JsonExtractString(string json, string key)
        {
            string quotedKey = "\"" + key + "\"";
            int keyIndex = json.IndexOf(quotedKey, StringComparison.OrdinalIgnoreCase);
            if (keyIndex < 0) return null;
            int colon = json.IndexOf(':', keyIndex + quotedKey.Length);
            if (colon < 0) return null;

            string rest = json.Substring(colon + 1).TrimStart();
            if (rest.StartsWith("null")) return null;
            if (!rest.StartsWith("\"")) return null;

            int end = 1;
            while (end < rest.Length)
            {
                int quote = rest.IndexOf('"', end);
                if (quote < 0) return null;
                int backslashes = 0;
                for (int p = quote - 1; p >= 0 && rest[p] == '\\'; p--) backslashes++;
                if (backslashes % 2 != 0)
                {
                    end = quote + 1;
                    continue;
                }
                end = quote;
                break;
            }
            if (end >= rest.Length) return null;
            return rest.Substring(1, end - 1).Replace("\\\"", "\"").Replace("\\\\", "\\");
        }

        // Extracts a JSON integer (or 0 on missing / non-numeric).
        private static long JsonExtractLong(string json, string key)
        {
            string quotedKey = "\"" + key + "\"";
            int keyIndex = json.IndexOf(quotedKey, StringComparison.OrdinalIgnoreCase);
            if (keyIndex < 0) return 0;
            int colon = json.IndexOf(':', keyIndex + quotedKey.Length);
            if (colon < 0) return 0;

            string rest = json.Substring(colon + 1).TrimStart();
            int len = 0;
            while (len < rest.Length && (char.IsDigit(rest[len]) || rest[len] == '-')) len++;
            if (len == 0) return 0;
            long v;
            return long.TryParse(rest.Substring(0, len), out v) ? v : 0;
        }

        private static int JsonExtractInt(string json, string key)
        {
            long v = JsonExtractLong(json, key);
            if (v < int.MinValue || v > int.MaxValue) return 0;
            return (int)v;
        }

        private static LicenseValidationResult ParseResponse(string json)
        {
            // Detect server-side rate-abuse block.
            if (JsonContains(json, "eula_rate_exceeded", "true"))
            {
                lock (_lock)
                {
                    _eulaRateExceeded = true;
                }
                return new LicenseValidationResult
                {
                    Success = false,
                    Message = "Activation limit reached for this device. Please wait a few hours and try again.",
                    LicenseType = null,
                };
            }

            bool eulaConfirmed = JsonContains(json, "eula_confirmed", "true");
            if (eulaConfirmed)
            {
                LicenseStore.MarkEulaServerConfirmed();
            }

            bool success = JsonContains(json, "success", "true");
            string message = JsonExtractString(json, "message") ?? "";

            // Registration enforcement - the server signals whether this machine must register
            // before licensing. A payload that omits the field leaves the state untouched.
            if (json.IndexOf("\"require_registration\"", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                RegistrationState.UpdateFromServer(JsonContains(json, "require_registration", "true"));
            }

            // Server-controlled free-tier limits.
            int config_runLimit = JsonExtractInt(json, "free_run_limit");
            int config_windowHours = JsonExtractInt(json, "free_window_hours");
            int config_graceSeconds = JsonExtractInt(json, "free_run_grace_seconds");
            if (config_runLimit > 0 || config_windowHours > 0 || config_graceSeconds > 0)
            {
                RunRateState.UpdateLimitsFromServer(config_runLimit, config_windowHours, config_graceSeconds);
            }

            if (!success)
            {
                // A refusal keeps a license validated within LicenseMinValidDuration, and a
                // response confirming the EULA leaves the cached license untouched as well.
                bool keepCachedState = false;
                lock (_lock)
                {
                    if (_isValid && _lastValidated != DateTime.MinValue &&
                        (DateTime.UtcNow - _lastValidated) < LicenseMinValidDuration)
                    {
                        keepCachedState = true;
                    }
                }
                if (!eulaConfirmed && !keepCachedState)
                {
                    lock (_lock)
                    {
                        _isValid = false;
                        _licenseType = null;
                        LicenseStore.SetLicense(false, null, _email, DateTime.MinValue);
                    }
                }
                return new LicenseValidationResult
                {
                    Success = false,
                    Message = string.IsNullOrEmpty(message) ? "No active license found for this email." : message,
                    LicenseType = null,
                };
            }

            string type = JsonExtractString(json, "license_type");
            if (type != "free" && type != "annual" && type != "edu" && type != "lifetime")
                type = "free";

            lock (_lock)
            {
                _isValid        = true;
                _licenseType    = type;
                _lastValidated  = DateTime.UtcNow;
                LicenseStore.SetLicense(true, _licenseType, _email, _lastValidated);
            }

            return new LicenseValidationResult
            {
                Success = true,
                Message = string.IsNullOrEmpty(message) ? "License validated. Unlimited solver runs enabled." : message,
                LicenseType = type,
            };
        }

        internal static void Init()
        {
            lock (_lock)
            {
                if (_initialized) return;
                _initialized = true;
                var snapshot = LicenseStore.GetLicense();
                _email = snapshot.Email;
                _licenseType = snapshot.Type;
                _isValid = snapshot.Valid;
                _lastValidated = snapshot.LastValidated;
            }
        }

        // Returns true when the cached license is a valid non-free license for a non-empty email
        // and still within the offline grace window.
        internal static bool HasValidLicense()
        {
            lock (_lock)
            {
                if (!_isValid || string.IsNullOrEmpty(_email)) return false;
                if (_licenseType == "free") return false;
                return LicenseResponseTrust.CachedLicenseWithinGrace(
                    _isValid, _licenseType, _lastValidated, DateTime.UtcNow);
            }
        }

        internal static bool IsEulaRateExceeded()
        {
            lock (_lock) { return _eulaRateExceeded; }
        }

        // Returns a short label for the license state.
        internal static string GetLicenseType()
        {
            lock (_lock)
            {
                if (HasValidLicense()) return _licenseType;
                if (_isValid && !string.IsNullOrEmpty(_licenseType) && _licenseType != "free")
                    return "expired";
                // No registered email means the user is unregistered; otherwise free tier.
                if (string.IsNullOrEmpty(RegistrationState.GetRegisteredEmail())) return "unregistered";
                return "free";
            }
        }

        internal static void SetEmail(string email)
        {
            lock (_lock)
            {
                _email = (email ?? "").Trim().ToLowerInvariant();
                if (string.IsNullOrEmpty(_email))
                {
                    _isValid = false;
                    _licenseType = null;
                    _lastValidated = System.DateTime.MinValue;
                    LicenseStore.ClearLicense();
                }
                else
                {
                    _isValid = false;
                    _licenseType = null;
                    LicenseStore.SetLicenseEmail(_email);
                }
            }
        }

        private static string GenerateNonce()
        {
            // 16 random bytes -> 32 hex chars. Per-request replay protection: server echoes this
            // back in the response, which is then covered by the signature, so a captured response
            // cannot be replayed for a different nonce.
            byte[] bytes = new byte[16];
            using (var rng = new RNGCryptoServiceProvider()) rng.GetBytes(bytes);
            var sb = new StringBuilder(32);
            foreach (byte b in bytes) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        // Returns true if the response signature + nonce + timestamp all check out. False
        // means the response should NOT be treated as proof of a valid license, because:
        //   - No public key is configured or no signature was sent, OR
        //   - The signature doesn't verify against the pinned public key, OR
        //   - The response nonce doesn't match what we sent (replay of an old response), OR
        //   - The signed timestamp is too far from the current time.
        private static bool VerifyResponseSignature(string body, string signatureHeader, string sentNonce, out string failReason)
        {
            failReason = null;
            if (string.IsNullOrEmpty(Config.LicenseResponsePublicKeyXml))
            {
                failReason = "no client public key configured";
                return false;
            }
            if (string.IsNullOrEmpty(signatureHeader)) { failReason = "no signature header"; return false; }

            byte[] bytes = Encoding.UTF8.GetBytes(body);

            // 1. RSA signature must be valid against the pinned public key.
            if (!LicenseSignature.VerifyRsa(bytes, signatureHeader))
            {
                failReason = "signature did not verify";
                return false;
            }

            // 2. Nonce in the signed body must equal the nonce we sent. Defeats replay of an
            //    older valid response against a different request.
            string responseNonce = JsonExtractString(body, "nonce") ?? "";
            if (!string.Equals(responseNonce, sentNonce, StringComparison.Ordinal))
            {
                failReason = "nonce mismatch (possible replay)";
                return false;
            }

            // 3. Timestamp within +/- 24h. Defeats replay of arbitrarily old captured responses
            //    even if the attacker could guess the nonce.
            long signedAt = JsonExtractLong(body, "signed_at");
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            if (Math.Abs(now - signedAt) > 24 * 3600)
            {
                failReason = "response timestamp outside allowed window";
                return false;
            }
            return true;
        }

        // Returns a cached-success result when a prior validation is still within the offline
        // grace window, otherwise the supplied "could not determine" result. Used on every
        // validate path where the server's status cannot be confirmed now - network failure,
        // unverifiable signature - so a transient problem doesn't falsely lock out a paying user.
        private static LicenseValidationResult OfflineGraceOrUnreachable(string unreachableMessage)
        {
            lock (_lock)
            {
                if (LicenseResponseTrust.CachedLicenseWithinGrace(
                        _isValid, _licenseType, _lastValidated, DateTime.UtcNow))
                {
                    return new LicenseValidationResult
                    {
                        Success = true,
                        Message = "Could not reach license server — using cached validation.",
                        LicenseType = _licenseType,
                    };
                }
            }
            return new LicenseValidationResult
            {
                Success = false,
                Message = unreachableMessage,
                LicenseType = null,
            };
        }

        internal static LicenseValidationResult Validate()
        {
            string email;
            lock (_lock)
            {
                email = _email;
            }

            if (string.IsNullOrEmpty(email))
            {
                email = RegistrationState.GetEmailForValidation();
            }

            string nonce = GenerateNonce();

            try
            {
                string deviceId = DataPaths.GetDeviceId();
                var eulaSnap = LicenseStore.GetEula();
                string eulaVersion = eulaSnap.ServerConfirmed ? "" : (eulaSnap.AcceptedVersion ?? "");
                string eulaAcceptedAt = eulaSnap.ServerConfirmed ? "0" : eulaSnap.AcceptedAt.Ticks.ToString();
                // Hand-rolled JSON keeps the plugin free of System.Web / DataContractJsonSerializer
                // dependencies. String values go through JsonEscape; eula_accepted_at is a number.
                string json = "{" +
                    "\"email\":"           + JsonEscape(email)         + "," +
                    "\"device_id\":"       + JsonEscape(deviceId)      + "," +
                    "\"eula_version\":"    + JsonEscape(eulaVersion)   + "," +
                    "\"eula_accepted_at\":" + eulaAcceptedAt            + "," +
                    "\"nonce\":"            + JsonEscape(nonce)         +
                "}";
                byte[] data = Encoding.UTF8.GetBytes(json);

                var req = (HttpWebRequest)WebRequest.Create(new Uri("https://www.license-server.example/license/validate.php"));
                req.Method = "POST";
                req.ContentType = "application/json";
                req.ContentLength = data.Length;
                req.Timeout = 45000;
                req.ReadWriteTimeout = 45000; // give the server time to finish its work on a slow line
                req.Headers.Add("X-License-Key", "m3-license-v1");
                req.UserAgent = "Mivora/" + Config.VersionHint;

                using (Stream stream = req.GetRequestStream())
                    stream.Write(data, 0, data.Length);

                string html;
                string signatureHeader;
                using (var resp = (HttpWebResponse)req.GetResponse())
                using (var sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                {
                    signatureHeader = resp.Headers["X-License-Signature"];
                    html = sr.ReadToEnd();
                }

                // Verify the signature on every successful response. When signed responses are
                // required, an unverified one falls back to the cached license; otherwise a
                // present but unverified signature is only traced.
                string sigFail;
                bool sigOk = VerifyResponseSignature(html, signatureHeader, nonce, out sigFail);
                if (!sigOk)
                {
                    if (Config.RequireSignedLicenseResponse)
                    {
                        Trace.WriteLine("Soltanix 3: license response signature not verified (" + sigFail +
                            "); keeping cached state");
                        return OfflineGraceOrUnreachable(
                            "License validation could not be verified. Please try again later.");
                    }
                    if (!string.IsNullOrEmpty(signatureHeader))
                    {
                        Trace.WriteLine("Soltanix 3: license response signature present but not verified (" +
                            sigFail + ")");
                    }
                }

                return ParseResponse(html);
            }
            catch (WebException ex)
            {
                var errResp = ex.Response as HttpWebResponse;
                if (errResp != null)
                {
                    using (errResp)
                    {
                        int code = (int)errResp.StatusCode;
                        if (code == 401 || code == 403)
                        {
                            // Parse the JSON body even on error status - the server returns
                            // {success:false,license_type:null,message:"..."}.
                            try
                            {
                                string errBody;
                                using (var sr = new StreamReader(errResp.GetResponseStream(), Encoding.UTF8))
                                    errBody = sr.ReadToEnd();

                                // A 401/403 may only clear the cached license when
                                // LicenseResponseTrust allows it for this signature result.
                                string rejectFail;
                                bool rejectSigned = VerifyResponseSignature(
                                    errBody, errResp.Headers["X-License-Signature"], nonce, out rejectFail);
                                if (LicenseResponseTrust.RejectionMayClearCache(code, rejectSigned))
                                {
                                    return ParseResponse(errBody);
                                }
                                Trace.WriteLine("Soltanix 3: license server answered " + code +
                                    " without a verified signature (" + rejectFail +
                                    "); keeping cached state");
                            }
                            catch (Exception parseEx)
                            {
                                Trace.WriteLine("Soltanix 3: failed to read license error response: " + parseEx.Message);
                            }
                        }
                    }
                }
                // Network-level failure or other HTTP error - allow offline grace if cached state is fresh.
                return OfflineGraceOrUnreachable(
                    "Could not reach license server. Please check your internet connection.");
            }
            catch (FormatException ex)
            {
                Trace.WriteLine("Soltanix 3: license response parse error: " + ex.Message);
                return new LicenseValidationResult
                {
                    Success = false,
                    Message = "License validation failed: could not parse server response.",
                    LicenseType = null,
                };
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Soltanix 3: unexpected validation error: " + ex.Message);
                return new LicenseValidationResult
                {
                    Success = false,
                    Message = "License validation failed unexpectedly.",
                    LicenseType = null,
                };
            }
        }

        // Queues a background Validate() only if:
        //   (a) the cached license is outside its grace window, or
        //   (b) more than 24h have passed since the last Validate() attempt.
        internal static void RevalidateIfExpired()
        {
            lock (_lock)
            {
                // Skip enqueuing if a revalidation is already pending.
                if (_revalidationQueued) return;

                bool expired = false;

                if (_isValid &&
                    !string.IsNullOrEmpty(_licenseType) &&
                    !LicenseResponseTrust.CachedLicenseWithinGrace(_isValid, _licenseType, _lastValidated, DateTime.UtcNow))
                {
                    expired = true;
                }

                // Respect the 24h refresh cooldown. _lastAttemptUtc is written both here and by
                // ValidateInBackground when the background task completes.
                if (_lastAttemptUtc > DateTime.MinValue &&
                    DateTime.UtcNow - _lastAttemptUtc > ConfigRefreshInterval)
                {
                    expired = true;
                }

                if (!expired) return;
                _revalidationQueued = true;
            }

            ThreadPool.QueueUserWorkItem(_ =>
            {
                try { Validate(); }
                finally
                {
                    lock (_lock)
                    {
                        _revalidationQueued = false;
                        // Always update _lastAttemptUtc when the task completes, so the cooldown
                        // gate works from the second attempt onwards.
                        _lastAttemptUtc = DateTime.UtcNow;
                    }
                }
            });
        }

        // Fire-and-forget background validation. WaitForValidation can be used to wait
        // briefly for it to finish.
        internal static void ValidateInBackground()
        {
            Interlocked.Increment(ref _pendingValidations);
            _validationDone.Reset();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    Validate();
                }
                finally
                {
                    // Record attempt timestamp so the 24h cooldown gate works.
                    lock (_lock) { _lastAttemptUtc = DateTime.UtcNow; }
                    if (Interlocked.Decrement(ref _pendingValidations) == 0)
                    {
                        _validationDone.Set();
                    }
                }
            });
        }

        internal static void WaitForValidation(int timeoutMs)
        {
            _validationDone.WaitOne(timeoutMs);
        }

        internal static void ClearCache()
        {
            lock (_lock)
            {
                _email = null;
                _isValid = false;
                _licenseType = null;
                _lastValidated = System.DateTime.MinValue;
                LicenseStore.ClearLicense();
            }
        }
    }
}
